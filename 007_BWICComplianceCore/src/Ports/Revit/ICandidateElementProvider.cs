using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// Reads the elements that could be BWIC openings, as plain facts the detection rules are then
    /// run over.
    /// </summary>
    public interface ICandidateElementProvider
    {
        /// <summary>
        /// Every element of a category the detection rules name, within <paramref name="scope"/>.
        /// </summary>
        Task<IReadOnlyList<CandidateElement>> CollectAsync(
            BwicDetectionSettings settings,
            ScanScopeSettings scope,
            IProgressReporter? progress,
            CancellationToken cancellationToken = default);
    }
}
