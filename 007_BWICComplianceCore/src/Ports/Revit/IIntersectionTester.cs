using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// Measures where each service actually crosses its opening, from the model's geometry.
    /// </summary>
    public interface IIntersectionTester
    {
        /// <summary>
        /// One result per request, in the order of <paramref name="requests"/>: the scan splits the
        /// results back to their openings by position.
        /// </summary>
        Task<IReadOnlyList<IntersectionResult>> TestAsync(
            IReadOnlyList<IntersectionRequest> requests,
            IntersectionSettings settings,
            IProgressReporter progress,
            CancellationToken cancellationToken = default);
    }
}
