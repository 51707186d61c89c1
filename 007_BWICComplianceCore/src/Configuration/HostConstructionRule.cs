using System;
using BWICCompliance.Core.Model.Modelling;

namespace BWICCompliance.Core.Configuration {
    /// <summary>
    /// A project's own statement of what a host is built from: where its layer materials or type
    /// name contain some text, it is this construction.
    /// </summary>
    /// <remarks>
    /// A rule may narrow what the model's own words established; it is never allowed to
    /// contradict it. That is the classifier's job, not this rule's.
    /// </remarks>
    public sealed class HostConstructionRule {
        /// <summary>The rule's id, named in what it produces. May be blank; the text then names it.</summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>The text looked for in the host's layer material names and type name, ignoring case.</summary>
        public string Contains { get; set; } = string.Empty;

        /// <summary>What a host that matches is built from.</summary>
        public HostMaterialFamily Construction { get; set; }

        /// <summary>The kind of host the rule is limited to, or null for every kind.</summary>
        public HostKind? Kind { get; set; }

        /// <summary>
        /// Whether a host of <paramref name="kind"/> whose words are <paramref name="evidence"/> is
        /// one this rule speaks for. A rule with no text matches nothing.
        /// </summary>
        public bool Matches(HostKind kind, string evidence) {
            if (string.IsNullOrWhiteSpace(Contains) || string.IsNullOrEmpty(evidence)) {
                return false;
            }
            if (Kind.HasValue && Kind.Value != kind) {
                return false;
            }
            return evidence.IndexOf(Contains.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
