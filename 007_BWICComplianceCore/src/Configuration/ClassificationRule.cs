using System.Collections.Generic;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Configuration {
    /// <summary>
    /// One rule of the service classification: the conditions a service must meet, and what the
    /// rule then says about it — its general type, material, form factor or a detail.
    /// </summary>
    /// <remarks>
    /// Every AllOf condition must hold, no NoneOf condition may, and at least one AnyOf condition
    /// must when there are any. An empty Categories list does not limit the rule.
    /// </remarks>
    public sealed class ClassificationRule {
        /// <summary>The rule's id, so what it produces can say where it came from.</summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>What the rule is for, for whoever reads the project file.</summary>
        public string? Description { get; set; }

        /// <summary>A switched-off rule keeps its place and id but never contributes.</summary>
        public bool Enabled { get; set; } = true;

        /// <summary>Built-in category names, such as "OST_PipeCurves", the rule is limited to. Empty means every category.</summary>
        public List<string> Categories { get; set; } = new List<string>();

        /// <summary>Conditions that must all hold.</summary>
        public List<ClassificationCondition> AllOf { get; set; } = new List<ClassificationCondition>();

        /// <summary>Conditions of which at least one must hold, when any are listed.</summary>
        public List<ClassificationCondition> AnyOf { get; set; } = new List<ClassificationCondition>();

        /// <summary>Conditions none of which may hold.</summary>
        public List<ClassificationCondition> NoneOf { get; set; } = new List<ClassificationCondition>();

        /// <summary>The general type the rule establishes, if it establishes one.</summary>
        public ServiceType? ServiceType { get; set; }

        /// <summary>The material the rule establishes, if it establishes one.</summary>
        public ServiceMaterial? Material { get; set; }

        /// <summary>The form factor the rule establishes, if it establishes one.</summary>
        public ServiceFormFactor? FormFactor { get; set; }

        /// <summary>A finer description, such as the grade, carried with the material.</summary>
        public string? Detail { get; set; }

        /// <summary>How far what the rule establishes can be relied on.</summary>
        public ParseConfidence Confidence { get; set; } = ParseConfidence.Medium;

        /// <summary>
        /// True when the rule states nothing at all, so matching it could never contribute.
        /// </summary>
        public bool IsEmpty => !ServiceType.HasValue
            && !Material.HasValue
            && !FormFactor.HasValue
            && string.IsNullOrWhiteSpace(Detail);
    }
}
