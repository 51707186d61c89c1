namespace BWICCompliance.Core.Configuration {
    /// <summary>How a condition compares.</summary>
    public enum ClassificationOperator {
        /// <summary>The field contains the value.</summary>
        Contains,
        /// <summary>The field equals the value exactly.</summary>
        Equals,
        /// <summary>The field starts with the value.</summary>
        StartsWith,
        /// <summary>The field ends with the value.</summary>
        EndsWith,
        /// <summary>The field matches the value as a regular expression.</summary>
        Regex,
        /// <summary>The field contains the value as a whole word, so "PE" does not match "Pedestal"
        /// or "GYPSUM PLASTERBOARD".</summary>
        ContainsWord
    }
}
