namespace BWICCompliance.Rules.Evaluation
{
    /// <summary>
    /// The kind of value a criterion compares against.
    /// </summary>
    public enum CriterionValueKind
    {
        /// <summary>There is no general criterion for the fact.</summary>
        Missing,

        /// <summary>A single measurement.</summary>
        Number,

        /// <summary>A single controlled entry.</summary>
        Enumeration,

        /// <summary>A fire rating.</summary>
        Rating,

        /// <summary>A measured or catalogued range.</summary>
        Range,

        /// <summary>
        /// A fact with no reasonable default — unresolved geometry, undocumented like-for-like.
        /// </summary>
        TriState,

        /// <summary>
        /// An explicit statement that the opening does not match the method rather than that it is
        /// undocumented.
        /// </summary>
        Violation,
    }
}
