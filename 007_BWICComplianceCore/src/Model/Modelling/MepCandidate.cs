using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// One MEP element collected for the scan, read once from the model so nothing later has to go
    /// back to it: its names and category, its box (over any insulation element wrapped on it), its
    /// section, system, materials, insulation and parameters.
    /// </summary>
    public sealed class MepCandidate {
        /// <summary>Creates the candidate.</summary>
        /// <param name="ref">The element.</param>
        /// <param name="builtInCategory">The built-in category name.</param>
        /// <param name="categoryName">The category as the model names it.</param>
        /// <param name="familyName">The family name, or empty.</param>
        /// <param name="typeName">The type name, or empty.</param>
        /// <param name="boundingBox">The box tested, in host coordinates, over any insulation element.</param>
        /// <param name="serviceType">What the category says the service is.</param>
        /// <param name="formFactor">The cross-section the element states.</param>
        /// <param name="outerDiameter">The outside diameter, or null.</param>
        /// <param name="width">The width, or null.</param>
        /// <param name="height">The height, or null.</param>
        /// <param name="systemName">The system the element belongs to, or null.</param>
        /// <param name="materialNames">Every material name the element states; null reads as none.</param>
        /// <param name="systemClassification">The kind of system, or null.</param>
        /// <param name="insulation">The insulation the model records on it, or null where it says nothing.</param>
        /// <param name="levelNames">The level or levels it sits on, or null.</param>
        /// <param name="parameters">The element's parameters as text; null reads as none.</param>
        /// <param name="fabricationPartRunId">The fabrication run the part belongs to, or null.</param>
        /// <param name="insulationElement">The insulation element folded onto it, or null.</param>
        /// <exception cref="ArgumentNullException"><paramref name="ref"/> is null.</exception>
        public MepCandidate(
            ElementRef @ref,
            string? builtInCategory,
            string? categoryName,
            string? familyName,
            string? typeName,
            Box3 boundingBox,
            ServiceType serviceType,
            ServiceFormFactor formFactor,
            Length? outerDiameter,
            Length? width,
            Length? height,
            string? systemName,
            IReadOnlyList<string>? materialNames,
            string? systemClassification,
            InsulationSpec? insulation,
            string? levelNames,
            IReadOnlyDictionary<string, string>? parameters,
            string? fabricationPartRunId,
            ElementRef? insulationElement) {
            Ref = @ref ?? throw new ArgumentNullException(nameof(@ref));
            BuiltInCategory = builtInCategory ?? string.Empty;
            CategoryName = categoryName ?? string.Empty;
            FamilyName = familyName ?? string.Empty;
            TypeName = typeName ?? string.Empty;
            BoundingBox = boundingBox;
            ServiceType = serviceType;
            FormFactor = formFactor;
            OuterDiameter = outerDiameter;
            Width = width;
            Height = height;
            SystemName = systemName;
            MaterialNames = materialNames ?? Array.Empty<string>();
            SystemClassification = systemClassification;
            Insulation = insulation;
            LevelNames = levelNames;
            Parameters = parameters ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // A part of a fabrication run is the run; any other element is a service of its own.
            RunId = string.IsNullOrEmpty(fabricationPartRunId) ? Ref.UniqueId : fabricationPartRunId;
            InsulationElement = insulationElement;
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

        /// <summary>The box tested, in host coordinates, over any insulation element.</summary>
        public Box3 BoundingBox { get; }

        /// <summary>What the category says the service is.</summary>
        public ServiceType ServiceType { get; }

        /// <summary>The cross-section the element states.</summary>
        public ServiceFormFactor FormFactor { get; }

        /// <summary>The outside diameter, or null.</summary>
        public Length? OuterDiameter { get; }

        /// <summary>The width, or null.</summary>
        public Length? Width { get; }

        /// <summary>The height, or null.</summary>
        public Length? Height { get; }

        /// <summary>The system the element belongs to, or null.</summary>
        public string? SystemName { get; }

        /// <summary>Every material name the element states.</summary>
        public IReadOnlyList<string> MaterialNames { get; }

        /// <summary>The kind of system, or null.</summary>
        public string? SystemClassification { get; }

        /// <summary>The insulation the model records on it, or null where it says nothing.</summary>
        public InsulationSpec? Insulation { get; }

        /// <summary>The level or levels it sits on, or null.</summary>
        public string? LevelNames { get; }

        /// <summary>The element's parameters as text.</summary>
        public IReadOnlyDictionary<string, string> Parameters { get; }

        /// <summary>
        /// The service the element is part of: the fabrication run for a fabrication part, else the
        /// element's own unique id. Penetrations sharing it are one service.
        /// </summary>
        public string RunId { get; }

        /// <summary>The insulation element folded onto it, or null.</summary>
        public ElementRef? InsulationElement { get; }
    }
}
