using System;

namespace BWICCompliance.Core.Model.Licensing {
    /// <summary>
    /// The words a licence token writes for its type and statuses, read into the core's enums.
    /// A word this version does not know reads as Unknown, which nothing treats as allowed.
    /// </summary>
    public static class LicenceVocabulary {
        /// <summary>The licence type a claim names: "trial", "multi_user", "Business"…</summary>
        public static LicenceType TypeOf(string text) => Read(text, LicenceType.Unknown);

        /// <summary>The licence status a claim names: "active", "suspended"…</summary>
        public static LicenceStatus StatusOf(string text) => Read(text, LicenceStatus.Unknown);

        /// <summary>The trial status a claim names: "active", "expired", "checklimitreached"…</summary>
        public static TrialStatus TrialStatusOf(string text) => Read(text, TrialStatus.Unknown);

        /// <summary>
        /// Matches the word against the member names, ignoring case, spaces, hyphens and
        /// underscores. A number is not a word, so "1" never reads as a member.
        /// </summary>
        private static T Read<T>(string text, T unknown) where T : struct {
            if (string.IsNullOrWhiteSpace(text)) {
                return unknown;
            }
            string word = Squash(text);
            foreach (string name in Enum.GetNames(typeof(T))) {
                if (string.Equals(Squash(name), word, StringComparison.OrdinalIgnoreCase)) {
                    return (T)Enum.Parse(typeof(T), name);
                }
            }
            return unknown;
        }

        private static string Squash(string text) {
            var squashed = new System.Text.StringBuilder(text.Length);
            foreach (char c in text) {
                if (c != '_' && c != '-' && !char.IsWhiteSpace(c)) {
                    squashed.Append(c);
                }
            }
            return squashed.ToString();
        }
    }
}
