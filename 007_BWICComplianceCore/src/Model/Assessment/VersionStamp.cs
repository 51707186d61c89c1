using System;

namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// What made an assessment: the add-in, the ruleset and the library, each as exactly as the
    /// record needs to reproduce it. Stamped on every result of a run.
    /// </summary>
    public sealed class VersionStamp {
        /// <param name="pluginVersion">The add-in's version.</param>
        /// <param name="rulesetId">The ruleset's id.</param>
        /// <param name="rulesetVersion">The ruleset's version.</param>
        /// <param name="rulesetHash">The hash of the ruleset's content.</param>
        /// <param name="librarySystemCount">How many tested systems the library held, as text.</param>
        /// <param name="libraryHash">The hash of the library's content.</param>
        public VersionStamp(
            string? pluginVersion,
            string? rulesetId,
            string? rulesetVersion,
            string? rulesetHash,
            string? librarySystemCount,
            string? libraryHash) {
            PluginVersion = pluginVersion ?? string.Empty;
            RulesetId = rulesetId ?? string.Empty;
            RulesetVersion = rulesetVersion ?? string.Empty;
            RulesetHash = rulesetHash ?? string.Empty;
            LibrarySystemCount = librarySystemCount ?? string.Empty;
            LibraryHash = libraryHash ?? string.Empty;
        }

        /// <summary>The add-in's version.</summary>
        public string PluginVersion { get; }

        /// <summary>The ruleset's id.</summary>
        public string RulesetId { get; }

        /// <summary>The ruleset's version.</summary>
        public string RulesetVersion { get; }

        /// <summary>The hash of the ruleset's content.</summary>
        public string RulesetHash { get; }

        /// <summary>How many tested systems the library held, as text.</summary>
        public string LibrarySystemCount { get; }

        /// <summary>The hash of the library's content.</summary>
        public string LibraryHash { get; }

        /// <summary>The ruleset as "id@version".</summary>
        public string RulesetReference => RulesetId + "@" + RulesetVersion;

        /// <summary>
        /// The library the assessment used, as one line: how many systems it held and the hash of
        /// their content, e.g. "42 systems, sha256:…". Either part is left out when it is not known.
        /// </summary>
        public string DatabaseVersion {
            get {
                var count = LibrarySystemCount.Trim();
                var hash = LibraryHash.Trim();
                if (count.Length == 0) return hash;
                var systems = count + (string.Equals(count, "1", StringComparison.Ordinal) ? " system" : " systems");
                return hash.Length == 0 ? systems : systems + ", " + hash;
            }
        }
    }
}
