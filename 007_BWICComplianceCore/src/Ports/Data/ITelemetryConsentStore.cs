using System;
using BWICCompliance.Core.Model.Telemetry;

namespace BWICCompliance.Core.Ports.Data
{
    /// <summary>
    /// Where the person's answer about sharing usage and diagnostics data is kept. Reading never
    /// fails: an answer that cannot be read is the default, which sends nothing.
    /// </summary>
    public interface ITelemetryConsentStore
    {
        /// <summary>The consent as last saved, or the default when none was.</summary>
        TelemetryConsent Load();

        /// <summary>The version of the consent text the person last answered, or null when they never did.</summary>
        string AcceptedVersion();

        /// <summary>Keeps <paramref name="consent"/>, given to the text of <paramref name="acceptedVersion"/> at <paramref name="acceptedUtc"/>.</summary>
        void Save(TelemetryConsent consent, string acceptedVersion, DateTimeOffset acceptedUtc);
    }
}
