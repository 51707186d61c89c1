using System;
using System.Globalization;

namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// Which element, in which model. The unique id survives a reload; the numeric id is only
    /// unique within its own model, so it is kept as the fallback.
    /// </summary>
    public sealed class ElementRef : IEquatable<ElementRef> {
        /// <summary>Creates the reference; with no source the element is in the open model.</summary>
        /// <exception cref="ArgumentNullException"><paramref name="uniqueId"/> is null.</exception>
        public ElementRef(string uniqueId, long id, ModelSource? source = null) {
            UniqueId = uniqueId ?? throw new ArgumentNullException(nameof(uniqueId));
            Id = id;
            Source = source ?? ModelSource.Host;
        }

        /// <summary>The element's unique id in its model.</summary>
        public string UniqueId { get; }

        /// <summary>The element's numeric id in its model.</summary>
        public long Id { get; }

        /// <summary>The model the element is in.</summary>
        public ModelSource Source { get; }

        /// <summary>True when the element is inside a linked model.</summary>
        public bool IsFromLink => Source.IsLink;

        /// <summary>
        /// The same element: same model and same unique id, or the same numeric id where neither
        /// carries a unique id.
        /// </summary>
        public bool Equals(ElementRef? other) {
            if (other is null || !Source.Equals(other.Source)) {
                return false;
            }
            if (UniqueId.Length == 0 && other.UniqueId.Length == 0) {
                return Id == other.Id;
            }
            return string.Equals(UniqueId, other.UniqueId, StringComparison.Ordinal);
        }

        /// <inheritdoc/>
        public override bool Equals(object? obj) => Equals(obj as ElementRef);

        /// <inheritdoc/>
        public override int GetHashCode() {
            unchecked {
                int forElement = UniqueId.Length == 0 ? Id.GetHashCode() : StringComparer.Ordinal.GetHashCode(UniqueId);
                return (Source.GetHashCode() * 397) ^ forElement;
            }
        }

        /// <summary>The numeric id, and the model when it is a link.</summary>
        public override string ToString() =>
            Id.ToString(CultureInfo.InvariantCulture) + (IsFromLink ? " in " + Source.DisplayName : string.Empty);
    }
}
