using System.Threading;
using System.Threading.Tasks;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// Offers what a scan could read in the active document, so a scope can be chosen before
    /// anything is scanned.
    /// </summary>
    public interface IScanScopeProvider
    {
        /// <summary>The active view, the opening categories with their counts, the links and the openings.</summary>
        Task<ScanScopeOffer> OfferAsync(CancellationToken cancellationToken = default);

        /// <summary>The active view and the links only: no category is counted and no opening listed.</summary>
        Task<ScanScopeOffer> SourcesOnlyAsync(CancellationToken cancellationToken = default);
    }
}
