using System;

namespace BWICCompliance.Core.Configuration {
    /// <summary>What a chosen source is searched for.</summary>
    [Flags]
    public enum ScanPurpose {
        /// <summary>Nothing. A source set to this is not searched.</summary>
        None = 0,
        /// <summary>Construction hosts only.</summary>
        Hosts = 1,
        /// <summary>Penetrating services only.</summary>
        Services = 2,
        /// <summary>Both.</summary>
        Both = Hosts | Services
    }
}
