using System;
using System.Collections.Generic;
using System.Globalization;

namespace BWICCompliance.Core.Model.Telemetry {
    /// <summary>
    /// One anonymous event, already scrubbed: its channel, its name, when it happened and the
    /// facts that go with it.
    /// </summary>
    public sealed class TelemetrySignal {
        private readonly DateTimeOffset _occurred;

        /// <summary>Creates a signal.</summary>
        /// <param name="channel">The channel it is sent on.</param>
        /// <param name="name">What happened.</param>
        /// <param name="occurred">When it happened.</param>
        /// <param name="facts">The facts sent with it; null is read as none.</param>
        public TelemetrySignal(TelemetryChannel channel, string name, DateTimeOffset occurred, IReadOnlyDictionary<string, string> facts) {
            if (string.IsNullOrWhiteSpace(name)) {
                throw new ArgumentException("A signal needs a name.", nameof(name));
            }
            Channel = channel;
            Name = name;
            _occurred = occurred;
            // Copied, so a caller changing its dictionary afterwards cannot change what is sent.
            var copy = new Dictionary<string, string>(StringComparer.Ordinal);
            if (facts != null) {
                foreach (KeyValuePair<string, string> fact in facts) {
                    copy[fact.Key] = fact.Value;
                }
            }
            Facts = copy;
        }

        /// <summary>The channel it is sent on.</summary>
        public TelemetryChannel Channel { get; }

        /// <summary>What happened.</summary>
        public string Name { get; }

        /// <summary>When it happened, as UTC to the second: <c>2025-03-01T09:30:00Z</c>.</summary>
        public string OccurredIso => _occurred.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

        /// <summary>The facts sent with it.</summary>
        public IReadOnlyDictionary<string, string> Facts { get; }
    }
}
