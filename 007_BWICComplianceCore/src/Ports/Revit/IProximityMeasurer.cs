using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// Measures what surrounds each opening: the free edge of its wall, the nearest door or window,
    /// and the slab.
    /// </summary>
    public interface IProximityMeasurer
    {
        /// <summary>
        /// One measurement per configuration, in the order of <paramref name="configurations"/>.
        /// </summary>
        Task<IReadOnlyList<ProximityMeasurement>> MeasureAsync(
            IReadOnlyList<OpeningConfiguration> configurations,
            IntersectionSettings settings,
            IProgressReporter progress,
            CancellationToken cancellationToken = default);
    }
}
