namespace BWICCompliance.Core.Model.Rules {
    /// <summary>
    /// How a criterion compares the model's value with the documented one. Each member is the
    /// ruleset's operator word in PascalCase (<c>ENUMERATION_ORDERED</c> is
    /// <see cref="EnumerationOrdered"/>), and the name is part of the ruleset's hash.
    /// </summary>
    public enum CriterionOperator {
        /// <summary>The model's number is at least the documented minimum.</summary>
        Minimum,
        /// <summary>The model's number is at most the documented maximum.</summary>
        Maximum,
        /// <summary>The model's number lies within the documented range.</summary>
        Range,
        /// <summary>The two texts are the same, ignoring case and surrounding spaces.</summary>
        Exact,
        /// <summary>The model's value is one of the documented list.</summary>
        Enumeration,
        /// <summary>The model's value is one of the documented list, or a kind of one of them.</summary>
        Taxonomy,
        /// <summary>The documented class is at least as strong as the project's minimum class.</summary>
        EnumerationOrdered,
        /// <summary>The model's yes or no is the documented one.</summary>
        Boolean,
        /// <summary>Whether the model has a feature agrees with the document's Required, Permitted or NotPermitted.</summary>
        Dependency,
        /// <summary>The documented fire rating covers the required one.</summary>
        FireRatingSatisfies
    }
}
