using System;

namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// A model a scan reads from: the open one, or one placement of a link. Two sources are the
    /// same source when their keys are.
    /// </summary>
    public sealed class ModelSource : IEquatable<ModelSource> {
        /// <summary>The key of the open model; a link's key is its placement's unique id.</summary>
        public const string HostKey = "host";

        private ModelSource(string key, string displayName, string? path, bool isLink) {
            Key = key;
            DisplayName = displayName;
            Path = path;
            IsLink = isLink;
        }

        /// <summary>The open model itself.</summary>
        public static ModelSource Host { get; } = new ModelSource(HostKey, "Open model", null, false);

        /// <summary>One placement of a linked model.</summary>
        /// <param name="key">The link placement's unique id.</param>
        /// <param name="displayName">The name shown for it; a blank name shows as "(unnamed link)".</param>
        /// <param name="path">The linked file, when it is loaded.</param>
        /// <exception cref="ArgumentException"><paramref name="key"/> is blank.</exception>
        public static ModelSource FromLink(string key, string? displayName, string? path = null) {
            if (string.IsNullOrWhiteSpace(key)) {
                throw new ArgumentException("A linked model needs a key.", nameof(key));
            }
            return new ModelSource(key, string.IsNullOrWhiteSpace(displayName) ? "(unnamed link)" : displayName!, path, true);
        }

        /// <summary>What identifies the source; compared ordinally.</summary>
        public string Key { get; }

        /// <summary>The name shown to the user.</summary>
        public string DisplayName { get; }

        /// <summary>The file a link was loaded from, or null.</summary>
        public string? Path { get; }

        /// <summary>True for a linked model, false for the open one.</summary>
        public bool IsLink { get; }

        /// <inheritdoc/>
        public bool Equals(ModelSource? other) =>
            other is not null && string.Equals(Key, other.Key, StringComparison.Ordinal);

        /// <inheritdoc/>
        public override bool Equals(object? obj) => Equals(obj as ModelSource);

        /// <inheritdoc/>
        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Key);

        /// <inheritdoc/>
        public override string ToString() => DisplayName;
    }
}
