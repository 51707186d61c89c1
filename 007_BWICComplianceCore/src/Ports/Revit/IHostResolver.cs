using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// Finds the wall, floor or other construction each opening sits in.
    /// </summary>
    public interface IHostResolver
    {
        /// <summary>
        /// One attribution per opening, in the order of <paramref name="openings"/>: the scan pairs
        /// them by position.
        /// </summary>
        Task<IReadOnlyList<HostAttribution>> ResolveAsync(
            IReadOnlyList<BwicOpening> openings,
            IntersectionSettings settings,
            ParameterMappingSettings mappings,
            IProgressReporter progress,
            CancellationToken cancellationToken = default);
    }
}
