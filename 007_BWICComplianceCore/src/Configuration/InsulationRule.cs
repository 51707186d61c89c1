namespace BWICCompliance.Core.Configuration {
    using BWICCompliance.Core.Model.Values;
    using System.Collections.Generic;

    /// <summary>
    /// One word or phrase that names a given kind of insulation, together with what that word is
    /// worth.
    /// </summary>
    public sealed class InsulationRule {

        /// <summary>The tool's own id for this rule, so what it produces can say where it came from.</summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>The kind of insulation these words describe.</summary>
        public InsulationKind Kind { get; set; }

        /// <summary>The words to look for, so a product spelt any of the ways the industry spells it
        /// is covered.</summary>
        public List<string> Keywords { get; set; } = new List<string>();

        /// <summary>How far the words themselves go, the same argument the material and shape rules make.</summary>
        public ParseConfidence Confidence { get; set; } = ParseConfidence.Medium;
    }
}
