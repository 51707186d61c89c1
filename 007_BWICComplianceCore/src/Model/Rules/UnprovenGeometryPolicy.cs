namespace BWICCompliance.Core.Model.Rules {
    /// <summary>
    /// What an opening whose geometry could not be established means for its result: whether a
    /// service really passes through it, and how it sits in its host.
    /// </summary>
    public enum UnprovenGeometryPolicy {
        /// <summary>The opening goes to a person rather than being called compliant on unproven geometry.</summary>
        ReviewRequired
    }
}
