namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// Why a compliance parameter did not take a value.
    /// </summary>
    public enum ParameterWriteProblem {
        /// <summary>No parameter of that name. Common on linked hosts, which is why it is reported
        /// rather than hidden.</summary>
        NotPresent,
        /// <summary>
        /// Each member is a distinct cause; LinkedModel is reported separately rather than as
        /// ReadOnly.
        /// </summary>
        ReadOnly,
        WrongStorageType,
        /// <summary>Elements in a linked model cannot be edited by this document.</summary>
        LinkedModel,
        Rejected,
        ElementMissing
    }
}
