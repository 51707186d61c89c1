using System.Globalization;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Rules.Evaluation
{
    /// <summary>
    /// One resolved value on one side of a comparison — the model's or the system's.
    ///
    /// A value can be present and still unusable. When it is not something anything parses or
    /// evaluates, the evaluator surfaces exactly that rather than guessing.
    /// </summary>
    public sealed class CriterionValue
    {
        private CriterionValue(CriterionValueKind kind, string display, ParseConfidence confidence,
            double? number = null, string text = null, FireRating rating = null,
            BoundedSpec range = default, Trilean triState = Trilean.Indeterminate)
        {
            Kind = kind;
            Display = display;
            Confidence = confidence;
            Number = number;
            Text = text;
            Rating = rating;
            Range = range;
            TriState = triState;
        }

        public CriterionValueKind Kind { get; }
        public string Display { get; }
        public ParseConfidence Confidence { get; }
        public double? Number { get; }
        public string Text { get; }
        public FireRating Rating { get; }
        public BoundedSpec Range { get; }
        public Trilean TriState { get; }

        /// <summary>
        /// Missing and Violation are separate: a violation is a value that is present but
        /// unreadable, and the evaluator fails it instead of applying the missing-value behaviour.
        /// </summary>
        public bool IsMissing => Kind == CriterionValueKind.Missing;
        public bool IsViolation => Kind == CriterionValueKind.Violation;

        public static CriterionValue Missing(string why = "not stated") =>
            new CriterionValue(CriterionValueKind.Missing, why, ParseConfidence.NotFound);

        /// <summary>
        /// A model value that could not be read as the requirement's type. It is named, carries
        /// the reason, and fails the assessment rather than being left for someone to spot in a
        /// properties pane.
        /// </summary>
        public static CriterionValue Violated(string display, string why) =>
            new CriterionValue(CriterionValueKind.Violation, display, ParseConfidence.UserStated, text: why);

        /// <summary>A measured value, in the unit the column carries.</summary>
        public static CriterionValue Measure(double value, string unit = null,
            ParseConfidence confidence = ParseConfidence.UserStated, string display = null)
        {
            // Uses the same "0.###" invariant format as the evaluator's Format, so 12.5 with "mm"
            // displays as "12.5 mm".
            string text = string.IsNullOrWhiteSpace(display)
                ? value.ToString("0.###", CultureInfo.InvariantCulture) + (string.IsNullOrEmpty(unit) ? string.Empty : " " + unit)
                : display;
            return new CriterionValue(CriterionValueKind.Number, text, confidence, number: value);
        }

        public static CriterionValue Count(int value) =>
            new CriterionValue(CriterionValueKind.Number,
                value.ToString(CultureInfo.InvariantCulture), ParseConfidence.UserStated, number: value);

        public static CriterionValue Enumeration(string value, string display = null,
            ParseConfidence confidence = ParseConfidence.UserStated) =>
            new CriterionValue(CriterionValueKind.Enumeration, display ?? value, confidence, text: value);

        public static CriterionValue Of(FireRating rating) =>
            rating == null ? Missing("no fire rating")
                : new CriterionValue(CriterionValueKind.Rating, rating.ToString(), rating.Confidence, rating: rating);

        public static CriterionValue Of(BoundedSpec range, string unit = "mm") =>
            range.IsUnbounded ? Missing("no limit stated")
                : new CriterionValue(CriterionValueKind.Range, range.Describe(unit),
                    ParseConfidence.UserStated, range: range);

        public static CriterionValue Of(Trilean value) =>
            new CriterionValue(CriterionValueKind.TriState,
                value == Trilean.Indeterminate ? "not established" : value.ToString().ToLowerInvariant(),
                value == Trilean.Indeterminate ? ParseConfidence.NotFound : ParseConfidence.UserStated,
                triState: value);

        public CriterionValue WithConfidence(ParseConfidence confidence) =>
            new CriterionValue(Kind, Display, confidence, Number, Text, Rating, Range, TriState);

        public override string ToString() => Display;
    }
}
