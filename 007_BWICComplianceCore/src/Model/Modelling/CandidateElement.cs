using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// An element that might be a builder's-work opening, as read from the model before any rule
    /// has looked at it: its names, its parameters as text, and where it stands.
    /// </summary>
    /// <remarks>
    /// Parameter lookups read the instance first and the type second, so what this particular
    /// element states wins over what its type states.
    /// </remarks>
    public sealed class CandidateElement {
        /// <summary>Creates the candidate.</summary>
        /// <param name="ref">The element.</param>
        /// <param name="builtInCategory">The built-in category name, such as OST_GenericModel.</param>
        /// <param name="categoryName">The category as the model names it.</param>
        /// <param name="familyName">The family name, or empty.</param>
        /// <param name="typeName">The type name, or empty.</param>
        /// <param name="instanceParameters">The instance parameters as text; null reads as none.</param>
        /// <param name="typeParameters">The type parameters as text; null reads as none.</param>
        /// <param name="levelName">The level, or null.</param>
        /// <param name="worksetName">The workset, or null.</param>
        /// <param name="phaseName">The phase it was created in, or null.</param>
        /// <param name="designOptionName">The design option, or null.</param>
        /// <param name="boundingBox">The box in host coordinates, or null.</param>
        /// <param name="location">The element's point, or null.</param>
        /// <exception cref="ArgumentNullException"><paramref name="ref"/> is null.</exception>
        public CandidateElement(
            ElementRef @ref,
            string? builtInCategory,
            string? categoryName,
            string? familyName,
            string? typeName,
            IReadOnlyDictionary<string, string>? instanceParameters,
            IReadOnlyDictionary<string, string>? typeParameters,
            string? levelName,
            string? worksetName,
            string? phaseName,
            string? designOptionName,
            Box3? boundingBox,
            Point3? location) {
            Ref = @ref ?? throw new ArgumentNullException(nameof(@ref));
            BuiltInCategory = builtInCategory ?? string.Empty;
            CategoryName = categoryName ?? string.Empty;
            FamilyName = familyName ?? string.Empty;
            TypeName = typeName ?? string.Empty;
            InstanceParameters = instanceParameters ?? Empty;
            TypeParameters = typeParameters ?? Empty;
            LevelName = levelName;
            WorksetName = worksetName;
            PhaseName = phaseName;
            DesignOptionName = designOptionName;
            BoundingBox = boundingBox;
            Location = location;
        }

        /// <summary>The element.</summary>
        public ElementRef Ref { get; }

        /// <summary>The built-in category name, or empty.</summary>
        public string BuiltInCategory { get; }

        /// <summary>The category as the model names it, or empty.</summary>
        public string CategoryName { get; }

        /// <summary>The family name, or empty.</summary>
        public string FamilyName { get; }

        /// <summary>The type name, or empty.</summary>
        public string TypeName { get; }

        /// <summary>The instance parameters as text.</summary>
        public IReadOnlyDictionary<string, string> InstanceParameters { get; }

        /// <summary>The type parameters as text.</summary>
        public IReadOnlyDictionary<string, string> TypeParameters { get; }

        /// <summary>The level, or null.</summary>
        public string? LevelName { get; }

        /// <summary>The workset, or null.</summary>
        public string? WorksetName { get; }

        /// <summary>The phase the element was created in, or null.</summary>
        public string? PhaseName { get; }

        /// <summary>The design option, or null.</summary>
        public string? DesignOptionName { get; }

        /// <summary>The box in host coordinates, or null.</summary>
        public Box3? BoundingBox { get; }

        /// <summary>The element's point, or null.</summary>
        public Point3? Location { get; }

        /// <summary>
        /// Whether the element has a parameter of this name, on the instance or else on the type,
        /// and its text. A parameter that exists with blank text is still found; a true answer never
        /// comes with a null value.
        /// </summary>
        public bool TryGetParameter(string name, out string value) {
            return TryGet(name, out value, out _);
        }

        /// <summary>
        /// The first of <paramref name="names"/>, in list order, that the element states with a
        /// non-blank value: the value, the parameter's name as its source, and whether it was read
        /// from the type rather than the instance.
        /// </summary>
        public bool TryGetFirstParameter(
            IEnumerable<string>? names,
            out string value,
            out string source,
            out bool fromType) {
            if (names != null) {
                foreach (string name in names) {
                    if (TryGet(name, out value, out fromType) && !string.IsNullOrWhiteSpace(value)) {
                        source = name;
                        return true;
                    }
                }
            }
            source = string.Empty;
            fromType = false;
            return Fail(out value);
        }

        /// <summary>
        /// The first parameter whose name contains one of <paramref name="fragments"/>, ignoring
        /// case, with a non-blank value. Fragments are tried in list order, and for each the instance
        /// is searched before the type.
        /// </summary>
        public bool TryGetParameterContaining(
            IEnumerable<string>? fragments,
            out string value,
            out string source,
            out bool fromType) {
            if (fragments != null) {
                foreach (string fragment in fragments) {
                    // An empty fragment is in every name, so it would accept any parameter at all.
                    if (string.IsNullOrEmpty(fragment)) {
                        continue;
                    }
                    if (TryContaining(InstanceParameters, fragment, out value, out source)) {
                        fromType = false;
                        return true;
                    }
                    if (TryContaining(TypeParameters, fragment, out value, out source)) {
                        fromType = true;
                        return true;
                    }
                }
            }
            source = string.Empty;
            fromType = false;
            return Fail(out value);
        }

        private bool TryGet(string name, out string value, out bool fromType) {
            fromType = false;
            if (string.IsNullOrEmpty(name)) {
                return Fail(out value);
            }
            if (TryNamed(InstanceParameters, name, out value)) {
                return true;
            }
            fromType = true;
            if (TryNamed(TypeParameters, name, out value)) {
                return true;
            }
            fromType = false;
            return Fail(out value);
        }

        /// <summary>
        /// The dictionary's own lookup first, then a scan ignoring case: parameter names are matched
        /// ignoring case whichever comparer the reader built the dictionary with.
        /// </summary>
        private static bool TryNamed(IReadOnlyDictionary<string, string> parameters, string name, out string value) {
            if (parameters.TryGetValue(name, out value) && value != null) {
                return true;
            }
            foreach (KeyValuePair<string, string> pair in parameters) {
                if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase) && pair.Value != null) {
                    value = pair.Value;
                    return true;
                }
            }
            return Fail(out value);
        }

        private static bool TryContaining(
            IReadOnlyDictionary<string, string> parameters, string fragment, out string value, out string source) {
            foreach (KeyValuePair<string, string> pair in parameters) {
                if (pair.Key != null
                    && pair.Key.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0
                    && !string.IsNullOrWhiteSpace(pair.Value)) {
                    value = pair.Value;
                    source = pair.Key;
                    return true;
                }
            }
            value = string.Empty;
            source = string.Empty;
            return false;
        }

        private static bool Fail(out string value) {
            value = string.Empty;
            return false;
        }

        private static readonly IReadOnlyDictionary<string, string> Empty =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}
