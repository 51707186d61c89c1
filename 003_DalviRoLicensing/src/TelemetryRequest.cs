using System.Collections.Generic;

namespace DalviRo.Licensing
{
    /// <summary>One anonymous usage or diagnostics signal, as it is posted.</summary>
    public sealed class TelemetryRequest
    {
        /// <summary>"usage" or "diagnostics".</summary>
        public string Channel { get; set; }

        /// <summary>What happened.</summary>
        public string Name { get; set; }

        /// <summary>When it happened, as ISO 8601 text in UTC.</summary>
        public string OccurredUtc { get; set; }

        /// <summary>Facts about it, by name.</summary>
        public Dictionary<string, string> Facts { get; set; } = new Dictionary<string, string>();
    }
}
