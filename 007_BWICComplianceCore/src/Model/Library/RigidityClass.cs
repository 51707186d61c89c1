namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// Whether a system is set against a rigid substrate, a flexible one, or either. Unstated
    /// is distinct from a negative, and "either" is an affirmative finding, never an absence.
    /// </summary>
    public enum RigidityClass {
        /// <summary>
        /// Unstated is first, so an unset value never claims suitability for either substrate.
        /// </summary>
        Unstated,
        /// <summary>Suitable for rigid substrates only.</summary>
        Rigid,
        /// <summary>Suitable for flexible substrates only.</summary>
        Flexible,
        /// <summary>Both.</summary>
        Either
    }
}
