using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// The construction an opening is assessed against, and any others it also passes through - a
    /// riser through the slabs of several storeys. Only the primary is assessed, because a tested
    /// system is documented for one construction; the others are kept so a reviewer can see them.
    /// </summary>
    public sealed class HostAttribution {
        /// <summary>Creates the attribution.</summary>
        /// <param name="primary">The construction assessed, or null when no host was found.</param>
        /// <param name="alsoCrossed">The other constructions passed through; null reads as none.</param>
        public HostAttribution(HostConstruction? primary, IReadOnlyList<HostConstruction>? alsoCrossed) {
            Primary = primary;
            AlsoCrossed = alsoCrossed ?? Array.Empty<HostConstruction>();
        }

        /// <summary>No host found.</summary>
        public static HostAttribution None { get; } = new HostAttribution(null, null);

        /// <summary>One host and nothing else crossed; no host at all when <paramref name="host"/> is null.</summary>
        public static HostAttribution Of(HostConstruction? host) {
            return host == null ? None : new HostAttribution(host, null);
        }

        /// <summary>The construction the opening is assessed against, or null.</summary>
        public HostConstruction? Primary { get; }

        /// <summary>The other constructions the opening passes through; never null.</summary>
        public IReadOnlyList<HostConstruction> AlsoCrossed { get; }

        /// <summary>True when the opening passes through more than one construction.</summary>
        public bool CrossesSeveral => AlsoCrossed.Count > 0;
    }
}
