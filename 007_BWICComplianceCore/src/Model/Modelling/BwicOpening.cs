using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// One builder's-work opening as detection found it: which element it is, what it is called,
    /// its shape and size with where those figures came from, and where it stands in the model.
    /// </summary>
    /// <remarks>
    /// A size the model does not state stays null; it is never filled with a guess.
    /// </remarks>
    public sealed class BwicOpening {
        /// <summary>Creates the opening.</summary>
        /// <param name="elementRef">The element the opening is.</param>
        /// <param name="mark">The short reference the opening is listed under.</param>
        /// <param name="familyName">The family name, or empty.</param>
        /// <param name="typeName">The type name, or empty.</param>
        /// <param name="shape">The shape of the hole.</param>
        /// <param name="detectionSource">What produced the detection.</param>
        /// <param name="detectionRuleId">The rule that accepted it, or null.</param>
        /// <param name="width">The hole's width, or null.</param>
        /// <param name="height">The hole's height, or null.</param>
        /// <param name="diameter">The hole's diameter, or null.</param>
        /// <param name="depth">The hole's depth through its host, or null.</param>
        /// <param name="provenance">Where the width, height and diameter came from.</param>
        /// <param name="location">The opening's point, or null.</param>
        /// <param name="boundingBox">The opening's box in host coordinates, or null when it has none.</param>
        /// <param name="levelName">The level, or null.</param>
        /// <param name="worksetName">The workset, or null.</param>
        /// <param name="phaseName">The phase it was created in, or null.</param>
        /// <param name="designOptionName">The design option, or null.</param>
        /// <param name="parameters">The element's parameters, instance values over type values.</param>
        /// <exception cref="ArgumentNullException"><paramref name="elementRef"/> is null.</exception>
        public BwicOpening(
            ElementRef elementRef,
            string? mark,
            string? familyName,
            string? typeName,
            OpeningShape shape,
            DetectionSource detectionSource,
            string? detectionRuleId,
            Length? width,
            Length? height,
            Length? diameter,
            Length? depth,
            ValueProvenance? provenance,
            Point3? location,
            Box3? boundingBox,
            string? levelName,
            string? worksetName,
            string? phaseName,
            string? designOptionName,
            IReadOnlyDictionary<string, string>? parameters) {
            Ref = elementRef ?? throw new ArgumentNullException(nameof(elementRef));
            OpeningMark = mark ?? string.Empty;
            FamilyName = familyName ?? string.Empty;
            TypeName = typeName ?? string.Empty;
            Shape = shape;
            DetectionSource = detectionSource;
            DetectionRuleId = detectionRuleId;
            Width = width;
            Height = height;
            Diameter = diameter;
            Depth = depth;
            // A size read from nowhere is still answered for, so the reader of a figure never
            // meets a null provenance.
            DimensionProvenance = provenance ?? ValueProvenance.Unknown;
            Location = location;
            BoundingBox = boundingBox;
            LevelName = levelName;
            WorksetName = worksetName;
            PhaseName = phaseName;
            DesignOptionName = designOptionName;
            Parameters = parameters ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The element the opening is.</summary>
        public ElementRef Ref { get; }

        /// <summary>The short reference the opening is listed under.</summary>
        public string OpeningMark { get; }

        /// <summary>The family name, or empty.</summary>
        public string FamilyName { get; }

        /// <summary>The type name, or empty.</summary>
        public string TypeName { get; }

        /// <summary>The shape of the hole.</summary>
        public OpeningShape Shape { get; }

        /// <summary>What produced the detection.</summary>
        public DetectionSource DetectionSource { get; }

        /// <summary>The detection rule that accepted the opening, or null.</summary>
        public string? DetectionRuleId { get; }

        /// <summary>The hole's width, or null where it is not established.</summary>
        public Length? Width { get; }

        /// <summary>The hole's height, or null where it is not established.</summary>
        public Length? Height { get; }

        /// <summary>The hole's diameter, or null where it is not established.</summary>
        public Length? Diameter { get; }

        /// <summary>The hole's depth through its host, or null.</summary>
        public Length? Depth { get; }

        /// <summary>Where the width, height and diameter came from.</summary>
        public ValueProvenance DimensionProvenance { get; }

        /// <summary>The opening's point, or null.</summary>
        public Point3? Location { get; }

        /// <summary>The opening's box in host coordinates, or null; an opening without one cannot be searched.</summary>
        public Box3? BoundingBox { get; }

        /// <summary>The level, or null.</summary>
        public string? LevelName { get; }

        /// <summary>The workset, or null.</summary>
        public string? WorksetName { get; }

        /// <summary>The phase the opening was created in, or null.</summary>
        public string? PhaseName { get; }

        /// <summary>The design option, or null.</summary>
        public string? DesignOptionName { get; }

        /// <summary>The element's parameters, instance values over type values.</summary>
        public IReadOnlyDictionary<string, string> Parameters { get; }
    }
}
