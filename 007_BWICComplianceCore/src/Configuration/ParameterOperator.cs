namespace BWICCompliance.Core.Configuration {
    /// <summary>How a parameter condition is tested.</summary>
    public enum ParameterOperator {
        /// <summary>The parameter is present.</summary>
        Exists,
        /// <summary>The parameter reads true or yes.</summary>
        IsTruthy,
        /// <summary>The parameter's text equals the value.</summary>
        Equals,
        /// <summary>The parameter's text contains the value.</summary>
        Contains,
        /// <summary>The parameter's text matches the value as a regular expression.</summary>
        Matches
    }
}
