namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// A yes/no answer that may not be known. Indeterminate is distinct from False: "not
    /// established" is never read as "no".
    /// </summary>
    public enum Trilean {
        /// <summary>
        /// Indeterminate is first, so an unset value never claims an answer.
        /// </summary>
        Indeterminate,
        /// <summary>Established as no.</summary>
        False,
        /// <summary>Established as yes.</summary>
        True
    }
}
