using System;

namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// Where a value came from and how far it can be trusted, so a report can say why it holds
    /// the figure it shows. Immutable; the factories name the kind of source.
    /// </summary>
    public sealed class ValueProvenance {
        private readonly string _origin;

        private ValueProvenance(string origin, string source, string? note, ParseConfidence confidence) {
            _origin = origin;
            Source = source ?? string.Empty;
            Note = note ?? string.Empty;
            Confidence = confidence;
        }

        /// <summary>Nothing is known about where the value came from, because there is no value.</summary>
        public static ValueProvenance Unknown { get; } =
            new ValueProvenance("not established", string.Empty, null, ParseConfidence.NotFound);

        /// <summary>What the value was read or worked out from: a parameter, a rule, a measurement.</summary>
        public string Source { get; }

        /// <summary>A sentence for the reader on how the value was arrived at; empty when there is none.</summary>
        public string Note { get; }

        /// <summary>How well the value is understood.</summary>
        public ParseConfidence Confidence { get; }

        /// <summary>Measured from the model's geometry, with no assumption in between.</summary>
        public static ValueProvenance MeasuredFromGeometry(string source, string? note = null) =>
            new ValueProvenance("measured from the geometry", source, note, ParseConfidence.Verified);

        /// <summary>Worked out from the geometry under a premise the note states, such as a centred service.</summary>
        public static ValueProvenance FromGeometry(string source, string? note = null) =>
            new ValueProvenance("worked out from the geometry", source, note, ParseConfidence.Medium);

        /// <summary>Read from a parameter someone filled in on the element.</summary>
        public static ValueProvenance FromInstanceParameter(string source, string? note = null) =>
            new ValueProvenance("read from an instance parameter", source, note, ParseConfidence.UserStated);

        /// <summary>Read from one of Revit's own parameters or elements, which it keeps itself.</summary>
        public static ValueProvenance FromBuiltInParameter(string source, string? note = null) =>
            new ValueProvenance("read from Revit", source, note, ParseConfidence.Exact);

        /// <summary>Inferred from a name; worth confirming.</summary>
        public static ValueProvenance FromNaming(string source, string? note = null) =>
            new ValueProvenance("inferred from a name", source, note, ParseConfidence.Low);

        /// <summary>Decided by a project setting, at the confidence the setting carries.</summary>
        public static ValueProvenance FromProjectSetting(string source, string? note, ParseConfidence confidence) =>
            new ValueProvenance("set by the project settings", source, note, confidence);

        /// <summary>The same provenance at another confidence, e.g. the one the matching rule states.</summary>
        public ValueProvenance WithConfidence(ParseConfidence confidence) =>
            new ValueProvenance(_origin, Source, Note, confidence);

        /// <summary>How and from what, e.g. "read from Revit: insulation element thickness".</summary>
        public override string ToString() =>
            string.IsNullOrEmpty(Source) ? _origin : _origin + ": " + Source;
    }
}
