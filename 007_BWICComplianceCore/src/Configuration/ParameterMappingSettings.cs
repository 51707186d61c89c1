using System;
using System.Collections.Generic;
using System.Globalization;
using BWICCompliance.Core.Model.Modelling;

namespace BWICCompliance.Core.Configuration {
    /// <summary>
    /// Where a host's fire rating is read from, and what this project has recorded about the
    /// constructions its host materials stand for. Stored as the project's parameter-mappings.json.
    /// </summary>
    public sealed class ParameterMappingSettings {
        /// <summary>
        /// Revit's own Fire Rating parameter, instance before type, and no construction recorded
        /// yet. A property missing from a saved file takes the same value.
        /// </summary>
        public static ParameterMappingSettings CreateDefault() => new ParameterMappingSettings();

        /// <summary>The parameters a host's fire rating is read from, in order; the first that holds a value is used.</summary>
        public List<string> FireRatingParameters { get; set; } = new List<string> { "Fire Rating" };

        /// <summary>Whether a host's instance parameter is read in preference to its type's.</summary>
        public bool PreferInstanceParameters { get; set; } = true;

        /// <summary>
        /// What this project's host materials stand for, tried in order; the first that matches
        /// and agrees with the model decides.
        /// </summary>
        public List<HostConstructionRule> HostConstructionRules { get; set; } = new List<HostConstructionRule>();

        /// <summary>
        /// What makes these settings unusable, in words; empty when they can be used.
        /// </summary>
        public IReadOnlyList<string> Validate() {
            var problems = new List<string>();

            // Without a parameter to read, no host could ever be given a rating.
            if (FireRatingParameters == null || !FireRatingParameters.Exists(p => !string.IsNullOrWhiteSpace(p))) {
                problems.Add("No fire rating parameter is named, so no host could be given a fire rating.");
            } else if (FireRatingParameters.Exists(string.IsNullOrWhiteSpace)) {
                problems.Add("A fire rating parameter name is blank.");
            }

            if (HostConstructionRules == null) {
                problems.Add("The host construction rules are missing; write an empty list for none.");
                return problems;
            }

            var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < HostConstructionRules.Count; i++) {
                HostConstructionRule rule = HostConstructionRules[i];
                string at = "Host construction rule " + (i + 1).ToString(CultureInfo.InvariantCulture);
                if (rule == null) {
                    problems.Add(at + " is empty.");
                    continue;
                }
                if (!string.IsNullOrWhiteSpace(rule.Id) && !ids.Add(rule.Id)) {
                    problems.Add("The host construction rule id '" + rule.Id + "' is used more than once.");
                }
                if (string.IsNullOrWhiteSpace(rule.Contains)) {
                    problems.Add(at + " names no text to look for, so it could never match.");
                }
                // A rule that yields Unknown records nothing, and one outside the list cannot be read back.
                if (rule.Construction == HostMaterialFamily.Unknown
                    || !Enum.IsDefined(typeof(HostMaterialFamily), rule.Construction)) {
                    problems.Add(at + " does not say what the host is built from.");
                }
            }

            return problems;
        }
    }
}
