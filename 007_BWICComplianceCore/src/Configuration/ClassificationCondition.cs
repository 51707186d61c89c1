namespace BWICCompliance.Core.Configuration {
    /// <summary>
    /// One test a classification rule makes of a service: which of its fields to read, how to
    /// compare, and against what.
    /// </summary>
    public sealed class ClassificationCondition {
        /// <summary>Which of the service's fields is read. Any of its names unless stated.</summary>
        public ClassificationField Field { get; set; } = ClassificationField.AnyName;

        /// <summary>How the field is compared with <see cref="Value"/>.</summary>
        public ClassificationOperator Operator { get; set; } = ClassificationOperator.Contains;

        /// <summary>What the field is compared with. A condition without one never matches.</summary>
        public string Value { get; set; } = string.Empty;

        /// <summary>
        /// The parameter read when <see cref="Field"/> is <see cref="ClassificationField.ParameterValue"/>;
        /// ignored otherwise.
        /// </summary>
        public string? ParameterName { get; set; }
    }
}
