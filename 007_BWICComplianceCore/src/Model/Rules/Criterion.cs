using System;

namespace BWICCompliance.Core.Model.Rules {
    /// <summary>
    /// One row of a ruleset: a model value compared with a documented value by an operator, and what
    /// the comparison concludes when either value is missing.
    /// </summary>
    public sealed class Criterion {
        /// <param name="id">The criterion's id, unique within its ruleset.</param>
        /// <param name="label">What the row is called in a report.</param>
        /// <param name="modelPath">The model value compared, such as "service.outerDiameter".</param>
        /// <param name="systemPath">The documented value compared, such as "serviceSpec.outerDiameterMm".</param>
        /// <param name="criterionOperator">How the two are compared.</param>
        /// <param name="onMissing">What a missing value concludes.</param>
        /// <param name="onSystemMissing">What a missing documented value concludes, where that differs; null to use <paramref name="onMissing"/>.</param>
        /// <param name="failMessage">The ruleset's own message for a failure, with {model} and {system} replaced; null for the engine's.</param>
        /// <param name="appliesWhen">The condition under which the criterion applies, or null for always.</param>
        /// <param name="unit">The unit of the values, such as "mm"; blank counts as millimetres.</param>
        /// <param name="reasonCode">The code a failure is reported under.</param>
        /// <param name="omitWhenNotApplicable">True to leave the row out of the report when its condition does not hold.</param>
        public Criterion(
            string id, string label, string modelPath, string systemPath, CriterionOperator criterionOperator,
            MissingBehaviour onMissing, MissingBehaviour? onSystemMissing, string failMessage,
            AppliesWhen appliesWhen = null, string unit = null, string reasonCode = null,
            bool omitWhenNotApplicable = false) {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Label = label;
            ModelPath = modelPath ?? throw new ArgumentNullException(nameof(modelPath));
            SystemPath = systemPath ?? throw new ArgumentNullException(nameof(systemPath));
            Operator = criterionOperator;
            OnMissing = onMissing;
            OnSystemMissing = onSystemMissing;
            FailMessage = failMessage;
            AppliesWhen = appliesWhen;
            Unit = unit;
            ReasonCode = reasonCode;
            OmitWhenNotApplicable = omitWhenNotApplicable;
        }

        /// <summary>The criterion's id, unique within its ruleset.</summary>
        public string Id { get; }

        /// <summary>What the row is called in a report.</summary>
        public string Label { get; }

        /// <summary>The model value compared.</summary>
        public string ModelPath { get; }

        /// <summary>The documented value compared.</summary>
        public string SystemPath { get; }

        /// <summary>How the two are compared.</summary>
        public CriterionOperator Operator { get; }

        /// <summary>What a missing value concludes.</summary>
        public MissingBehaviour OnMissing { get; }

        /// <summary>What a missing documented value concludes, or null to use <see cref="OnMissing"/>.</summary>
        public MissingBehaviour? OnSystemMissing { get; }

        /// <summary>The ruleset's own message for a failure, or null for the engine's.</summary>
        public string FailMessage { get; }

        /// <summary>The condition under which the criterion applies, or null for always.</summary>
        public AppliesWhen AppliesWhen { get; }

        /// <summary>The unit of the values, or null; blank counts as millimetres.</summary>
        public string Unit { get; }

        /// <summary>The code a failure is reported under, or null.</summary>
        public string ReasonCode { get; }

        /// <summary>True to leave the row out of the report when its condition does not hold.</summary>
        public bool OmitWhenNotApplicable { get; }
    }
}
