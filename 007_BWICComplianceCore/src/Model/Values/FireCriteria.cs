using System;

namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// The performance criteria a fire rating states. Load-bearing capacity, leakage and
    /// structural stability are a construction's own criteria; a penetration seal is classified
    /// for integrity and insulation.
    /// </summary>
    [Flags]
    public enum FireCriteria {
        /// <summary>No criterion stated.</summary>
        None = 0,
        /// <summary>R: load-bearing capacity.</summary>
        LoadBearing = 1,
        /// <summary>E: integrity.</summary>
        Integrity = 2,
        /// <summary>I: insulation.</summary>
        Insulation = 4,
        /// <summary>W: radiation.</summary>
        Radiation = 8,
        /// <summary>S: smoke leakage.</summary>
        Leakage = 16,
        /// <summary>Stability, the first figure of a BS 476 rating such as 60/60/60.</summary>
        StructuralStability = 32
    }
}
