using System;

namespace BWICCompliance.Core.Model.Rules {
    /// <summary>
    /// A model value the ruleset needs before any tested system is compared, and what its absence
    /// means.
    /// </summary>
    public sealed class RequiredDatum {
        /// <param name="field">The model value, such as "host.fireRating".</param>
        /// <param name="onMissing">What its absence means.</param>
        /// <param name="appliesWhen">The condition under which it is required, or null for always.</param>
        public RequiredDatum(string field, MissingBehaviour onMissing, AppliesWhen appliesWhen) {
            Field = field ?? throw new ArgumentNullException(nameof(field));
            OnMissing = onMissing;
            AppliesWhen = appliesWhen;
        }

        /// <summary>The model value required.</summary>
        public string Field { get; }

        /// <summary>What its absence means.</summary>
        public MissingBehaviour OnMissing { get; }

        /// <summary>The condition under which it is required, or null for always.</summary>
        public AppliesWhen AppliesWhen { get; }
    }
}
