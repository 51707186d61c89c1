namespace BWICCompliance.Core.Model.Telemetry {
    /// <summary>
    /// What a person has agreed to share: each channel on its own, and nothing until asked.
    /// </summary>
    public sealed class TelemetryConsent {
        /// <summary>Nothing shared: what holds until the person says otherwise.</summary>
        public static TelemetryConsent Default { get; } = new TelemetryConsent(false, false);

        /// <summary>Creates a consent.</summary>
        /// <param name="usageAllowed">Whether usage data may be sent.</param>
        /// <param name="diagnosticsAllowed">Whether diagnostics may be sent.</param>
        public TelemetryConsent(bool usageAllowed, bool diagnosticsAllowed) {
            UsageAllowed = usageAllowed;
            DiagnosticsAllowed = diagnosticsAllowed;
        }

        /// <summary>Whether usage data may be sent.</summary>
        public bool UsageAllowed { get; }

        /// <summary>Whether diagnostics may be sent.</summary>
        public bool DiagnosticsAllowed { get; }

        /// <summary>Whether a signal on <paramref name="channel"/> may be sent. A channel this version does not know is refused.</summary>
        public bool Allows(TelemetryChannel channel) {
            switch (channel) {
                case TelemetryChannel.Usage:
                    return UsageAllowed;
                case TelemetryChannel.Diagnostics:
                    return DiagnosticsAllowed;
                default:
                    return false;
            }
        }
    }
}
