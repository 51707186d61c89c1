using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// Shows an element in the model: selects it and brings it into view.
    /// </summary>
    public interface IElementSelector
    {
        /// <summary>Selects and zooms to <paramref name="reference"/>, and says how far that got.</summary>
        Task<SelectionOutcome> ShowAsync(ElementRef reference, CancellationToken cancellationToken = default);
    }
}
