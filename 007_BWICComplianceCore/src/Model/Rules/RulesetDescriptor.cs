namespace BWICCompliance.Core.Model.Rules {
    /// <summary>
    /// One ruleset file as found: what it is, where it came from, its hash, and whether it loaded —
    /// with the reason when it did not, so a refused file is shown rather than silently missing.
    /// </summary>
    public sealed class RulesetDescriptor {
        /// <param name="rulesetId">The ruleset's id, or the file name when none could be read.</param>
        /// <param name="version">Its version, or "?" when none could be read.</param>
        /// <param name="title">Its title.</param>
        /// <param name="hash">The hash of what was loaded; empty when nothing was.</param>
        /// <param name="source">The file it came from.</param>
        /// <param name="isValid">True when it loaded and may be used.</param>
        /// <param name="problem">Why it was refused, or null.</param>
        public RulesetDescriptor(
            string rulesetId, string version, string title, string hash, string source, bool isValid,
            string problem) {
            RulesetId = rulesetId;
            Version = version;
            Title = title;
            Hash = hash;
            Source = source;
            IsValid = isValid;
            Problem = problem;
        }

        /// <summary>The ruleset's id, or the file name when none could be read.</summary>
        public string RulesetId { get; }

        /// <summary>Its version, or "?" when none could be read.</summary>
        public string Version { get; }

        /// <summary>Its title.</summary>
        public string Title { get; }

        /// <summary>The hash of what was loaded; empty when nothing was.</summary>
        public string Hash { get; }

        /// <summary>The file it came from.</summary>
        public string Source { get; }

        /// <summary>True when it loaded and may be used.</summary>
        public bool IsValid { get; }

        /// <summary>Why it was refused, or null when it loaded.</summary>
        public string Problem { get; }
    }
}
