using BWICCompliance.Core.Model.Assessment;

namespace BWICCompliance.Core.Configuration {
    /// <summary>
    /// One compliance field and the opening parameter it is written into.
    /// </summary>
    public sealed class ParameterWriteMapping {
        /// <summary>What is written.</summary>
        public ComplianceField Field { get; set; }

        /// <summary>The text parameter on the opening it is written into.</summary>
        public string ParameterName { get; set; } = string.Empty;

        /// <summary>A mapping switched off is kept but neither written nor declared.</summary>
        public bool Enabled { get; set; } = true;
    }
}
