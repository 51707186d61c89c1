namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// Whether the tested construction takes insulation. Unstated is a distinct state, not a default
    /// to "not insulated".
    /// </summary>
    public enum InsulationRequirement {
        /// <summary>
        /// Unstated is first, so an unset value reads as unstated rather than not permitted.
        /// </summary>
        Unstated,
        Required,
        Permitted,
        NotPermitted
    }
}
