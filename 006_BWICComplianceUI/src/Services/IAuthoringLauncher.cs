using System.Threading.Tasks;
using BWICCompliance.Core.Model.Library;

namespace BWICCompliance.UI.Services;

/// <summary>
/// Opens the tested-detail editor for the library's authoring actions. Each call resolves to
/// true when the user saved a draft, so the library knows to read itself again.
/// </summary>
public interface IAuthoringLauncher
{
    /// <summary>Authors a new tested detail.</summary>
    Task<bool> AddAsync();

    /// <summary>Edits <paramref name="draft"/> in place; it keeps its id and revision.</summary>
    Task<bool> EditAsync(TestedSystem draft);

    /// <summary>Authors a new tested detail that starts as a copy of <paramref name="source"/>.</summary>
    Task<bool> DuplicateAsync(TestedSystem source);

    /// <summary>Authors the next revision of <paramref name="source"/>, which itself is left as it is.</summary>
    Task<bool> CreateRevisionAsync(TestedSystem source);
}
