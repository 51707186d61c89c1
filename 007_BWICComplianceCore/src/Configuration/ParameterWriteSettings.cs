using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Assessment;

namespace BWICCompliance.Core.Configuration {
    /// <summary>
    /// Whether the check's results are written back into the openings' parameters, and into which.
    /// Stored as the project's parameter-write-back.json.
    /// </summary>
    public sealed class ParameterWriteSettings {
        /// <summary>
        /// Writing off, with every compliance field mapped to a "BWIC ..." parameter ready for when
        /// it is switched on. A property missing from a saved file takes the same value.
        /// </summary>
        public static ParameterWriteSettings CreateDefault() => new ParameterWriteSettings();

        /// <summary>
        /// Whether results are written at all. Off until the parameters have been bound to the
        /// opening families, because writing into parameters that are not there only fails.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>Whether a parameter that already holds the value is left alone rather than written again.</summary>
        public bool SkipUnchanged { get; set; } = true;

        /// <summary>Each compliance field and the parameter it goes into.</summary>
        public List<ParameterWriteMapping> Mappings { get; set; } = DefaultMappings();

        /// <summary>
        /// The mappings that are switched on and name a parameter, in order: what a write fills and
        /// what the shared parameter file declares.
        /// </summary>
        public IReadOnlyList<ParameterWriteMapping> Active() {
            var active = new List<ParameterWriteMapping>();
            if (Mappings == null) {
                return active;
            }
            foreach (ParameterWriteMapping mapping in Mappings) {
                if (mapping != null && mapping.Enabled && !string.IsNullOrWhiteSpace(mapping.ParameterName)) {
                    active.Add(mapping);
                }
            }
            return active;
        }

        /// <summary>
        /// What makes these settings unusable, in words; empty when they can be used.
        /// </summary>
        public IReadOnlyList<string> Validate() {
            var problems = new List<string>();
            if (Mappings == null) {
                problems.Add("The parameter mappings are missing; write an empty list for none.");
                return problems;
            }

            // Names compare trimmed and without regard to case, as the shared parameter GUIDs are
            // derived: two such names would declare one parameter twice.
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (ParameterWriteMapping mapping in Mappings) {
                if (mapping == null) {
                    problems.Add("A parameter mapping is empty.");
                    continue;
                }
                if (!Enum.IsDefined(typeof(ComplianceField), mapping.Field)) {
                    problems.Add("A parameter mapping names a field this version does not know: " + mapping.Field + ".");
                    continue;
                }
                if (!mapping.Enabled) {
                    continue;
                }
                if (string.IsNullOrWhiteSpace(mapping.ParameterName)) {
                    problems.Add("The " + mapping.Field + " mapping is switched on but names no parameter.");
                    continue;
                }
                if (!names.Add(mapping.ParameterName.Trim())) {
                    problems.Add("The parameter '" + mapping.ParameterName.Trim() + "' is mapped more than once.");
                }
            }
            return problems;
        }

        /// <summary>One mapping per compliance field, in the order the fields are declared.</summary>
        private static List<ParameterWriteMapping> DefaultMappings() {
            var mappings = new List<ParameterWriteMapping>();
            foreach (ComplianceField field in Enum.GetValues(typeof(ComplianceField))) {
                mappings.Add(new ParameterWriteMapping { Field = field, ParameterName = "BWIC " + Words(field.ToString()) });
            }
            return mappings;
        }

        /// <summary>"ReasonCode" becomes "Reason Code".</summary>
        private static string Words(string name) {
            var words = new System.Text.StringBuilder(name.Length + 4);
            for (int i = 0; i < name.Length; i++) {
                if (i > 0 && char.IsUpper(name[i])) {
                    words.Append(' ');
                }
                words.Append(name[i]);
            }
            return words.ToString();
        }
    }
}
