using System;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// An element in a category the scan does not search, noticed only so that an opening reported
    /// as blank can say what is in it.
    /// </summary>
    public sealed class NoticedElement {
        /// <summary>Creates the record.</summary>
        /// <param name="ref">The element.</param>
        /// <param name="builtInCategory">The built-in category name.</param>
        /// <param name="categoryName">The category in words.</param>
        /// <param name="familyName">The family name, or empty.</param>
        /// <param name="typeName">The type name, or empty.</param>
        /// <param name="boundingBox">The element's box in host coordinates.</param>
        /// <exception cref="ArgumentNullException"><paramref name="ref"/> is null.</exception>
        public NoticedElement(
            ElementRef @ref,
            string? builtInCategory,
            string? categoryName,
            string? familyName,
            string? typeName,
            Box3 boundingBox) {
            Ref = @ref ?? throw new ArgumentNullException(nameof(@ref));
            BuiltInCategory = builtInCategory ?? string.Empty;
            CategoryName = categoryName ?? string.Empty;
            FamilyName = familyName ?? string.Empty;
            TypeName = typeName ?? string.Empty;
            BoundingBox = boundingBox;
        }

        /// <summary>The element.</summary>
        public ElementRef Ref { get; }

        /// <summary>The built-in category name, or empty.</summary>
        public string BuiltInCategory { get; }

        /// <summary>The category in words, or empty.</summary>
        public string CategoryName { get; }

        /// <summary>The family name, or empty.</summary>
        public string FamilyName { get; }

        /// <summary>The type name, or empty.</summary>
        public string TypeName { get; }

        /// <summary>The element's box in host coordinates.</summary>
        public Box3 BoundingBox { get; }
    }
}
