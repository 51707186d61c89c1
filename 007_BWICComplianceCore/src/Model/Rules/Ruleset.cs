using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Model.Rules {
    /// <summary>
    /// A named, versioned standard the engine assesses openings against: its settings, the model
    /// values it requires, and its criteria in the order a report lists them.
    /// </summary>
    public sealed class Ruleset {
        /// <param name="rulesetId">The ruleset's id, such as "bwic-default".</param>
        /// <param name="version">Its version, such as "1.0.0".</param>
        /// <param name="title">The title a person reads.</param>
        /// <param name="settings">Its engine-level settings.</param>
        /// <param name="requiredData">The model values it requires before any comparison.</param>
        /// <param name="criteria">Its criteria, in the order a report lists them.</param>
        /// <param name="description">What it is for, or null.</param>
        /// <param name="extendsId">The id of the ruleset it extends, or null.</param>
        /// <param name="extendsVersion">The version of the ruleset it extends, or null.</param>
        public Ruleset(
            string rulesetId, string version, string title, RulesetSettings settings,
            IReadOnlyList<RequiredDatum> requiredData, IReadOnlyList<Criterion> criteria,
            string description = null, string extendsId = null, string extendsVersion = null) {
            RulesetId = rulesetId ?? throw new ArgumentNullException(nameof(rulesetId));
            Version = version ?? throw new ArgumentNullException(nameof(version));
            Title = title;
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            if (requiredData == null) throw new ArgumentNullException(nameof(requiredData));
            if (criteria == null) throw new ArgumentNullException(nameof(criteria));
            // Copied, so the standard a hash was taken of cannot change under it.
            RequiredData = new List<RequiredDatum>(requiredData).AsReadOnly();
            Criteria = new List<Criterion>(criteria).AsReadOnly();
            Description = description;
            ExtendsId = extendsId;
            ExtendsVersion = extendsVersion;
        }

        /// <summary>The ruleset's id.</summary>
        public string RulesetId { get; }

        /// <summary>Its version.</summary>
        public string Version { get; }

        /// <summary>The title a person reads.</summary>
        public string Title { get; }

        /// <summary>What it is for, or null.</summary>
        public string Description { get; }

        /// <summary>The id of the ruleset it extends, or null.</summary>
        public string ExtendsId { get; }

        /// <summary>The version of the ruleset it extends, or null.</summary>
        public string ExtendsVersion { get; }

        /// <summary>Its engine-level settings.</summary>
        public RulesetSettings Settings { get; }

        /// <summary>The model values it requires before any comparison.</summary>
        public IReadOnlyList<RequiredDatum> RequiredData { get; }

        /// <summary>Its criteria, in the order a report lists them.</summary>
        public IReadOnlyList<Criterion> Criteria { get; }

        /// <summary>The ruleset as it is cited: "id@version".</summary>
        public string Reference => RulesetId + "@" + Version;

        /// <summary>The requirement for <paramref name="field"/>, or null when the ruleset does not require it.</summary>
        public RequiredDatum RequirementFor(string field) {
            foreach (RequiredDatum datum in RequiredData)
                if (string.Equals(datum.Field, field, StringComparison.Ordinal)) return datum;
            return null;
        }
    }
}
