using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// One layer of a host's compound structure, outermost first in its list: the material's name
    /// as the model gives it, its thickness, its function, and whether it is the structural layer
    /// or part of the core.
    /// </summary>
    /// <param name="MaterialName">The material's name, or empty where the layer names none.</param>
    /// <param name="Thickness">The layer's thickness.</param>
    /// <param name="Function">The layer's function as the model states it (structure, finish, ...).</param>
    /// <param name="IsStructural">True for the layer the structure names as its structural material.</param>
    /// <param name="IsCore">True for a layer inside the core boundaries.</param>
    public sealed record MaterialLayer(
        string MaterialName,
        Length Thickness,
        string Function,
        bool IsStructural,
        bool IsCore);
}
