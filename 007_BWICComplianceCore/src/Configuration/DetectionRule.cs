using System.Collections.Generic;

namespace BWICCompliance.Core.Configuration {
    /// <summary>
    /// One way of recognising a BWIC opening among the model's elements.
    /// </summary>
    /// <remarks>
    /// Every criterion that is stated must hold; a criterion left empty does not constrain. The
    /// name and workset patterns are regular expressions, unanchored and case-sensitive unless
    /// they carry <c>(?i)</c>.
    /// </remarks>
    public sealed class DetectionRule {
        /// <summary>The rule's id, recorded against every opening it finds.</summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>What the rule looks for, in words; the reason an opening it finds carries.</summary>
        public string? Description { get; set; }

        /// <summary>A switched-off rule is shown in the report but never applied.</summary>
        public bool Enabled { get; set; } = true;

        /// <summary>Built-in category names, such as "OST_GenericModel". Empty means any category.</summary>
        public List<string> Categories { get; set; } = new List<string>();

        /// <summary>Patterns of which the family name must match at least one.</summary>
        public List<string> FamilyNamePatterns { get; set; } = new List<string>();

        /// <summary>Patterns of which the type name must match at least one.</summary>
        public List<string> TypeNamePatterns { get; set; } = new List<string>();

        /// <summary>Patterns of which the workset name must match at least one.</summary>
        public List<string> WorksetPatterns { get; set; } = new List<string>();

        /// <summary>A parameter the element must carry as stated, or null for none.</summary>
        public ParameterCondition? Parameter { get; set; }
    }
}
