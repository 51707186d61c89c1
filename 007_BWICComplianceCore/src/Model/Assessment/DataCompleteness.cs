using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// What an opening's model data holds of the facts a ruleset requires before anything is
    /// matched: the ones stated directly, the ones worked out from other values, the ones missing,
    /// and the ones that do not apply to this opening. Matching waits for the missing ones, because
    /// nothing measured against a library can stand in for a fact the model does not carry.
    /// </summary>
    public sealed class DataCompleteness {
        private readonly IReadOnlyDictionary<string, string> _sources;

        /// <param name="supplied">Required facts the model states directly; null is read as none.</param>
        /// <param name="derived">Required facts worked out from other values; null is read as none.</param>
        /// <param name="missing">Required facts the model does not carry and matching cannot go without; null is read as none.</param>
        /// <param name="excluded">Required facts that do not apply to this opening; null is read as none.</param>
        /// <param name="sources">Where each fact comes from in the model, by the name used in the lists; null is read as none known.</param>
        /// <param name="statusWhileMissing">What the ruleset makes of the opening while a fact is missing.</param>
        public DataCompleteness(
            IReadOnlyList<string>? supplied,
            IReadOnlyList<string>? derived,
            IReadOnlyList<string>? missing,
            IReadOnlyList<string>? excluded,
            IReadOnlyDictionary<string, string>? sources = null,
            ComplianceStatus statusWhileMissing = ComplianceStatus.InsufficientData) {
            Supplied = supplied ?? Array.Empty<string>();
            Derived = derived ?? Array.Empty<string>();
            Missing = missing ?? Array.Empty<string>();
            Excluded = excluded ?? Array.Empty<string>();
            _sources = sources ?? new Dictionary<string, string>(StringComparer.Ordinal);
            StatusWhileMissing = statusWhileMissing;
        }

        /// <summary>Required facts the model states directly. Never null.</summary>
        public IReadOnlyList<string> Supplied { get; }

        /// <summary>Required facts worked out from other values rather than stated. Never null.</summary>
        public IReadOnlyList<string> Derived { get; }

        /// <summary>Required facts the model does not carry. Never null.</summary>
        public IReadOnlyList<string> Missing { get; }

        /// <summary>Required facts that do not apply to this opening. Never null.</summary>
        public IReadOnlyList<string> Excluded { get; }

        /// <summary>
        /// Whether the opening can be matched: nothing the ruleset requires is missing. A derived
        /// fact counts as present.
        /// </summary>
        public bool IsSufficientForMatching => Missing.Count == 0;

        /// <summary>
        /// The status the ruleset gives the opening while a fact it requires is missing, such as
        /// Review Required or Insufficient Data. Only read when <see cref="IsSufficientForMatching"/>
        /// is false.
        /// </summary>
        public ComplianceStatus StatusWhileMissing { get; }

        /// <summary>
        /// What is missing, worked out and not needed, one statement per line. Facts stated directly
        /// are counted, not named.
        /// </summary>
        public string Describe() {
            var lines = new List<string>(3);
            var needed = Supplied.Count + Derived.Count + Missing.Count;

            if (Missing.Count > 0) {
                lines.Add("The model does not carry " + Number(Missing.Count) + " of the " + Number(needed) +
                    (needed == 1 ? " fact" : " facts") + " the ruleset needs: " + Join(Missing) + ".");
            } else {
                lines.Add(needed == 0
                    ? "The ruleset needs no particular fact about this opening."
                    : "The model carries all " + Number(needed) + (needed == 1 ? " fact" : " facts") + " the ruleset needs.");
            }

            if (Derived.Count > 0) lines.Add("Worked out from other values rather than stated: " + Join(Derived) + ".");
            if (Excluded.Count > 0) lines.Add("Not needed for this opening: " + Join(Excluded) + ".");

            return string.Join(Environment.NewLine, lines.ToArray());
        }

        /// <summary>
        /// Where each missing or worked-out fact comes from in the model, one per line, so whoever
        /// fixes the model knows where to look. Empty when no source is known for any of them.
        /// </summary>
        public string DescribeSources() {
            var text = new StringBuilder();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            Append(text, seen, Missing);
            Append(text, seen, Derived);
            return text.ToString();
        }

        private void Append(StringBuilder text, HashSet<string> seen, IReadOnlyList<string> facts) {
            foreach (var fact in facts) {
                // A fact named twice, or with no known source, adds no line.
                if (fact == null || !seen.Add(fact)) continue;
                if (!_sources.TryGetValue(fact, out var source) || string.IsNullOrWhiteSpace(source)) continue;
                if (text.Length > 0) text.Append(Environment.NewLine);
                text.Append(fact).Append(": ").Append(source.Trim());
            }
        }

        private static string Join(IReadOnlyList<string> facts) {
            var names = new List<string>(facts.Count);
            foreach (var fact in facts) if (!string.IsNullOrWhiteSpace(fact)) names.Add(fact);
            return string.Join(", ", names.ToArray());
        }

        private static string Number(int value) {
            return value.ToString(CultureInfo.CurrentCulture);
        }
    }
}
