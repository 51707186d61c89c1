using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// Reads the services (pipes, ducts, cable trays and the rest) that could pass through an
    /// opening, from every source the scan searches for services.
    /// </summary>
    public interface IMepCandidateProvider
    {
        /// <summary>Every service in the categories the intersection settings search.</summary>
        Task<IReadOnlyList<MepCandidate>> CollectAsync(
            IntersectionSettings settings,
            IProgressReporter? progress,
            CancellationToken cancellationToken = default);
    }
}
