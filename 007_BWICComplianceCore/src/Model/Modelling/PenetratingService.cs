using System;
using System.Collections.Generic;
using System.Globalization;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// A service as it passes through one opening: the element, what classification established
    /// about it, its size and the insulation it presents to the opening.
    /// </summary>
    public sealed class PenetratingService {
        /// <summary>Creates the service.</summary>
        /// <param name="ref">The element; for an opening that could not be searched, the opening's own.</param>
        /// <param name="classification">What was established about it; null reads as nothing.</param>
        /// <param name="outerDiameter">The outside diameter, or null.</param>
        /// <param name="width">The width, or null.</param>
        /// <param name="height">The height, or null.</param>
        /// <param name="insulation">The insulation it presents to the opening, or null where nothing is recorded.</param>
        /// <param name="systemName">The system it belongs to, or null.</param>
        /// <param name="familyName">The family name, or null.</param>
        /// <param name="typeName">The type name, or null.</param>
        /// <param name="materialNames">The material names the element states; null reads as none.</param>
        /// <param name="parameters">The element's parameters as text; null reads as none.</param>
        /// <param name="runId">The service the element is part of, or null when it is not resolved to one.</param>
        /// <param name="categoryName">The category as the model names it, or null.</param>
        /// <exception cref="ArgumentNullException"><paramref name="ref"/> is null.</exception>
        public PenetratingService(
            ElementRef @ref,
            ServiceClassificationResult? classification,
            Length? outerDiameter,
            Length? width,
            Length? height,
            InsulationSpec? insulation = null,
            string? systemName = null,
            string? familyName = null,
            string? typeName = null,
            IReadOnlyList<string>? materialNames = null,
            IReadOnlyDictionary<string, string>? parameters = null,
            string? runId = null,
            string? categoryName = null) {
            Ref = @ref ?? throw new ArgumentNullException(nameof(@ref));
            Classification = classification ?? ServiceClassificationResult.Unknown;
            OuterDiameter = outerDiameter;
            Width = width;
            Height = height;
            Insulation = insulation;
            SystemName = systemName;
            FamilyName = familyName ?? string.Empty;
            TypeName = typeName ?? string.Empty;
            MaterialNames = materialNames ?? Array.Empty<string>();
            Parameters = parameters ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            RunId = string.IsNullOrEmpty(runId) ? null : runId;
            CategoryName = categoryName ?? string.Empty;
        }

        /// <summary>The element.</summary>
        public ElementRef Ref { get; }

        /// <summary>What classification established about the service.</summary>
        public ServiceClassificationResult Classification { get; }

        /// <summary>The service type, as classification established it.</summary>
        public ServiceType Type => Classification.Type;

        /// <summary>The material, as classification established it.</summary>
        public ServiceMaterial Material => Classification.Material;

        /// <summary>The cross-section, as classification established it.</summary>
        public ServiceFormFactor FormFactor => Classification.FormFactor;

        /// <summary>The outside diameter, or null.</summary>
        public Length? OuterDiameter { get; }

        /// <summary>The width, or null.</summary>
        public Length? Width { get; }

        /// <summary>The height, or null.</summary>
        public Length? Height { get; }

        /// <summary>The insulation it presents to the opening, or null where nothing is recorded.</summary>
        public InsulationSpec? Insulation { get; }

        /// <summary>The system it belongs to, or null.</summary>
        public string? SystemName { get; }

        /// <summary>The family name, or empty.</summary>
        public string FamilyName { get; }

        /// <summary>The type name, or empty.</summary>
        public string TypeName { get; }

        /// <summary>The material names the element states.</summary>
        public IReadOnlyList<string> MaterialNames { get; }

        /// <summary>The element's parameters as text.</summary>
        public IReadOnlyDictionary<string, string> Parameters { get; }

        /// <summary>The service the element is part of, or null when it was not resolved to one.</summary>
        public string? RunId { get; }

        /// <summary>The category as the model names it, or empty.</summary>
        public string CategoryName { get; }

        /// <summary>
        /// The size in words: "Ø 110 mm" by the outside diameter, which wins, else "300 × 100 mm" by
        /// width and height, or the one of those that is stated; empty when no size is stated.
        /// </summary>
        public string DescribeSize() {
            if (OuterDiameter.HasValue) {
                return "Ø " + Millimetres(OuterDiameter.Value);
            }
            if (Width.HasValue && Height.HasValue) {
                return Number(Width.Value) + " × " + Millimetres(Height.Value);
            }
            if (Width.HasValue) {
                return "width " + Millimetres(Width.Value);
            }
            if (Height.HasValue) {
                return "height " + Millimetres(Height.Value);
            }
            return string.Empty;
        }

        private static string Millimetres(Length length) => Number(length) + " mm";

        private static string Number(Length length) =>
            length.Millimetres.ToString("0.#", CultureInfo.InvariantCulture);
    }
}
