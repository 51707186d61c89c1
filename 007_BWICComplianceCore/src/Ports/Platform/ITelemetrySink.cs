using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Model.Telemetry;

namespace BWICCompliance.Core.Ports.Platform
{
    /// <summary>
    /// Where a telemetry signal is posted. Consent is decided before a signal gets here.
    /// </summary>
    public interface ITelemetrySink
    {
        /// <summary>Posts one signal; true when it was sent, false when it was not (never throws for a network failure).</summary>
        Task<bool> SendAsync(TelemetrySignal signal, CancellationToken cancellationToken = default);
    }
}
