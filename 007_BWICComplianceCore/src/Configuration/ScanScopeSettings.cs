using System.Collections.Generic;

namespace BWICCompliance.Core.Configuration {

    /// <summary>
    /// What the scan command gathers from.
    /// <para>An empty Sources list means nothing has been decided yet, and every source is read,
    /// which is what a project made before this choice existed did.</para>
    /// </summary>
    public sealed class ScanScopeSettings {

        /// <summary>
        /// The active view is the default, so a scan covers the whole model only when asked to.
        /// </summary>
        public ScanCoverage Coverage { get; set; } = ScanCoverage.ActiveView;

        /// <summary>
        /// Empty on a fresh project; the settings class adds no meaning of its own to an empty list
        /// here.
        /// </summary>
        public List<string> OpeningCategories { get; set; } = new List<string>();

        public List<string> OpeningKeys { get; set; } = new List<string>();

        /// <summary>The open documents and links the user has chosen, and what is searched in each.
        /// Empty means not configured yet, which is not the same as nothing being chosen: an old
        /// project predates the choice and must not be locked out of the scan because of it.</summary>
        public List<ScanSourceScope> Sources { get; set; } = new List<ScanSourceScope>();

        /// <summary>
        /// Any entry at all counts as configured, even one whose purpose is None.
        /// </summary>
        public bool IsConfigured => Sources.Count > 0;

        /// <summary>A fresh start: nothing configured.</summary>
        public static ScanScopeSettings CreateDefault() => new ScanScopeSettings();

        /// <summary>
        /// Whether the settings ask for this source to be searched for <paramref name="purpose"/>.
        /// Everything is read while nothing is configured; a configured source not in the list is not read.
        /// </summary>
        public bool Reads(string key, ScanPurpose purpose) {
            // An unconfigured project reads every source for every purpose, None included.
            if (!IsConfigured) {
                return true;
            }
            foreach (var source in Sources) {
                if (SameKey(source.Key, key)) {
                    // The first matching source decides; a later entry with the same key is never
                    // consulted. Both bits must be present: a Hosts-only source answers false for
                    // Both. Asking for None is always false.
                    return (source.Purpose & purpose) == purpose && purpose != ScanPurpose.None;
                }
            }
            // Once configured, a source missing from the list is not read, including the active
            // document if it is absent.
            return false;
        }

        /// <summary>
        /// Keys are compared ordinally, so keys differing only in case are different sources.
        /// </summary>
        private static bool SameKey(string first, string second) {
            if (first != null && second != null) {
                return string.Equals(first, second, System.StringComparison.Ordinal);
            }
            // Both null is the same document seen through the same active-document path, which is
            // the only place either form is ever null rather than a real name.
            return first == null && second == null;
        }
    }
}
