namespace BWICCompliance.Core.Configuration {
    /// <summary>
    /// One model, linked or open beside the current one, and what this project searches it for.
    /// </summary>
    public sealed class ScanSourceScope {
        /// <summary>Creates the scope; a source without a name is shown as "(unnamed)".</summary>
        public ScanSourceScope(string key, string displayName, ScanPurpose purpose) {
            // Key is kept exactly as given, null included, because null is what marks the open
            // document itself.
            Key = key;
            // Only the shown name falls back; Key is not replaced, so matching by key is
            // unaffected by a blank name.
            DisplayName = string.IsNullOrWhiteSpace(displayName) ? "(unnamed)" : displayName;
            Purpose = purpose;
        }
        /// <summary>
        /// Which document this is, or null for the open document itself.
        /// </summary>
        public string Key { get; }
        /// <summary>The name shown in the settings screen. This is not the same thing as
        /// <see cref="Key"/>: two different models with one name could collide on the key while
        /// keeping distinct names here.</summary>
        public string DisplayName { get; }
        /// <summary>What to search it for.</summary>
        public ScanPurpose Purpose { get; }

        /// <summary>Key is null for the document actually being edited.</summary>
        public bool IsActiveDocument => Key == null;

        /// <summary>False for a chosen source searched for nothing.</summary>
        public bool IsSearched => Purpose != ScanPurpose.None;

        /// <summary>For the settings screen, which has no other reason to reach inside.</summary>
        public override string ToString() => DisplayName + " — " + Purpose;
    }
}
