namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// The kind of host construction. Other is a genuine "none of the above" and is not Unknown,
    /// which means the lookup did not run.
    /// </summary>
    public enum HostKind {
        /// <summary>
        /// Unknown is first, so an unset kind means the lookup did not run, never Other.
        /// </summary>
        Unknown,
        Wall,
        Floor,
        Roof,
        Ceiling,
        StructuralFraming,
        /// <summary>
        /// Other is pinned at 99, away from the values that may be added.
        /// </summary>
        Other = 99
    }
}
