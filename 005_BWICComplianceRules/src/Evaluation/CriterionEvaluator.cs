/*
 * Decides one check's verdict by comparing a criterion's model-side value with its documented
 * system-side value. Evaluate first rejects null arguments. It then fails an unreadable model
 * value, routes an absent value on either side to ForMissing, and dispatches on the operator to
 * one private comparison per operator. The comparisons build their results through the Pass, Fail
 * and Indeterminate helpers, which stamp the criterion's id, label, reason code and model path,
 * plus the spec row id, on every outcome. Settings are only read, for the length tolerance and the
 * policy on a direction the documentation leaves unbounded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Rules;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Rules.Evaluation
{
    /// <summary>
    /// Applies one criterion's operator to two CriterionValues and produces a CheckOutcome.
    ///
    /// The discipline that makes this trustworthy: when either side is Missing, when a value does
    /// not parse, when the documentation leaves a direction open — the result is Indeterminate,
    /// never Fail and never Pass. A run that could only pass or fail pending a human is reported
    /// as exactly that.
    /// </summary>
    public static class CriterionEvaluator
    {
        public static CheckOutcome Evaluate(Criterion criterion, CriterionValue model, CriterionValue system,
            RulesetSettings settings, string specRowId = null)
        {
            if (criterion == null) throw new ArgumentNullException(nameof(criterion));
            if (model == null) throw new ArgumentNullException(nameof(model));
            if (system == null) throw new ArgumentNullException(nameof(system));
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            // A value that cannot even be read is a violation on its face, whatever the operator:
            // a direction the assessor wrote down could not be either satisfied or refuted. It
            // fails, with what they wrote as the reason.
            if (model.IsViolation && !system.IsMissing)
                return CheckOutcome.Fail(criterion.Id, criterion.Label, model.Display, system.Display,
                    model.Text ?? model.Display, criterion.ReasonCode,
                    ParseConfidence.UserStated, specRowId, criterion.ModelPath);

            // A model value that could not be read reaches this point only when the system side is
            // missing. It is then handled as an absence on the documentation side, because the
            // violation check above requires the system side to be present.
            if (model.IsMissing || system.IsMissing)
                return ForMissing(criterion, model, system);

            // Any operator without a case here throws NotSupportedException, so each new
            // CriterionOperator member needs a branch in this switch.
            switch (criterion.Operator)
            {
                case CriterionOperator.Minimum: return Bound(criterion, model, system, settings, true, specRowId);
                case CriterionOperator.Maximum: return Bound(criterion, model, system, settings, false, specRowId);
                case CriterionOperator.Range: return Range(criterion, model, system, settings, specRowId);
                case CriterionOperator.Exact: return Exact(criterion, model, system, specRowId);
                case CriterionOperator.Enumeration: return Enumeration(criterion, model, system, specRowId);
                case CriterionOperator.Taxonomy: return Taxonomy(criterion, model, system, specRowId);
                case CriterionOperator.EnumerationOrdered: return Ordered(criterion, model, system, specRowId);
                case CriterionOperator.Boolean: return Boolean(criterion, model, system, specRowId);
                case CriterionOperator.FireRatingSatisfies: return FireRating(criterion, model, system, settings, specRowId);
                case CriterionOperator.Dependency: return Dependency(criterion, model, system, settings, specRowId);
                default: throw new NotSupportedException($"'{criterion.Operator}' is not an operator this engine implements.");
            }
        }

        // -------------------------------------------------------------------
        // Absence, decided by which side it is on
        // -------------------------------------------------------------------

        private static CheckOutcome ForMissing(Criterion criterion, CriterionValue model, CriterionValue system)
        {
            // The phrase names the side that is blank. The bracketed part uses the model's Display
            // whenever the model is missing, and otherwise the system's. For example, a model
            // built with Missing() and a present system gives "The model does not state this (not
            // stated)."
            string which = model.IsMissing
                ? (system.IsMissing ? "Neither the model nor the documentation states this" : "The model does not state this")
                : "The documentation does not state this";
            string detail = which + " (" + (model.IsMissing ? model.Display : system.Display) + ").";

            // The system side's own behaviour applies when it is the thing that is blank and the
            // ruleset says the blank case means something different from the model being blank —
            // a fire door with no fire rating is a different fact from a model with none stated.
            MissingBehaviour behaviour = system.IsMissing && criterion.OnSystemMissing.HasValue
                ? criterion.OnSystemMissing.Value
                : criterion.OnMissing;

            // Fail and NotApplicable are handled explicitly, and every other MissingBehaviour
            // value falls to Indeterminate. None of these three outcomes carries a spec row id,
            // because ForMissing is not given one.
            switch (behaviour)
            {
                case MissingBehaviour.Fail:
                    return CheckOutcome.Fail(criterion.Id, criterion.Label, model.Display, system.Display, detail,
                        criterion.ReasonCode, ParseConfidence.NotFound, modelPath: criterion.ModelPath);

                case MissingBehaviour.NotApplicable:
                    return CheckOutcome.NotApplicable(criterion.Id, criterion.Label,
                        detail + " The ruleset does not require it.", criterion.ReasonCode, criterion.ModelPath);

                default:
                    return CheckOutcome.Indeterminate(criterion.Id, criterion.Label, model.Display, system.Display,
                        detail, criterion.ReasonCode, ParseConfidence.NotFound, modelPath: criterion.ModelPath);
            }
        }

        // -------------------------------------------------------------------
        // The operators
        // -------------------------------------------------------------------

        private static CheckOutcome Bound(Criterion criterion, CriterionValue model, CriterionValue system,
            RulesetSettings settings, bool atLeast, string specRowId)
        {
            // AsSpec turns the system side into a bound. A Range value is used as it is, a single
            // documented number becomes both minimum and maximum, and anything without a number
            // becomes Unbounded. An Unbounded spec then takes the open-direction branch below.
            double? value = model.Number;
            BoundedSpec limit = AsSpec(system);

            if (value == null)
                return Indeterminate(criterion, model, system, "The model value is not a number.", specRowId);

            // A bound on the direction the documentation does not constrain. This is the case the
            // whole system exists to handle honestly: it is indeterminate, not a pass.
            double? bound = atLeast ? limit.Minimum : limit.Maximum;
            if (bound == null)
            {
                // Every policy except NoConstraint keeps the open direction indeterminate,
                // so a new policy value defaults to the cautious reading.
                if (settings.UnboundedDirectionPolicy != UnboundedDirectionPolicy.NoConstraint)
                    return Indeterminate(criterion, model, system,
                        "The documentation states no limit in this direction. Whether that means 'no limit' " +
                        "or 'not recorded' is a judgement for a human.", specRowId);

                return Pass(criterion, model, system,
                    "The documentation states no limit in this direction, and this project reads that as no constraint.",
                    specRowId);
            }

            // Tolerance applies only to lengths, meaning a unit that is blank or "mm", and it
            // always widens the limit in the model's favour. Example: a minimum of 50 with a 0.5
            // tolerance accepts 49.6, because 49.6 >= 49.5.
            double tolerance = IsLength(criterion.Unit) ? settings.LengthToleranceMillimetres : 0.0;
            bool holds = atLeast
                ? value.Value >= bound.Value - tolerance
                : value.Value <= bound.Value + tolerance;

            string direction = atLeast ? "at least" : "at most";
            if (!holds)
                return Fail(criterion, model, system,
                    $"{model.Display} is not {direction} the documented {Format(bound.Value, criterion.Unit)}.", specRowId);

            return Pass(criterion, model, system,
                $"{model.Display} is {direction} the documented {Format(bound.Value, criterion.Unit)}.", specRowId);
        }

        /// <summary>
        /// Unlike Bound, this method hands the whole decision to BoundedSpec.Covers, passing it the
        /// open-direction policy and the same length tolerance. It maps the result True to a pass,
        /// False to a fail, and any other value to indeterminate.
        /// </summary>
        private static CheckOutcome Range(Criterion criterion, CriterionValue model, CriterionValue system,
            RulesetSettings settings, string specRowId)
        {
            double? value = model.Number;
            if (value == null) return Indeterminate(criterion, model, system, "The model value is not a number.", specRowId);
            BoundedSpec range = AsSpec(system);

            switch (range.Covers(value, settings.UnboundedDirectionPolicy,
                IsLength(criterion.Unit) ? settings.LengthToleranceMillimetres : 0.0))
            {
                case Trilean.True:
                    return Pass(criterion, model, system,
                        $"{model.Display} is within the documented {range.Describe(criterion.Unit ?? "mm")}.", specRowId);
                case Trilean.False:
                    return Fail(criterion, model, system,
                        $"{model.Display} is outside the documented {range.Describe(criterion.Unit ?? "mm")}.", specRowId);
                default:
                    return Indeterminate(criterion, model, system,
                        $"{model.Display} against {range.Describe(criterion.Unit ?? "mm")} — the documentation does " +
                        "not bound this direction, so the question is open.", specRowId);
            }
        }

        /// <summary>
        /// Both sides prefer Text over Display, are trimmed, and are compared ignoring case. So "
        /// Steel" matches "steel", but "Steel " does not match "Steel sheet".
        /// </summary>
        private static CheckOutcome Exact(Criterion criterion, CriterionValue model, CriterionValue system, string specRowId)
        {
            // Exact is an identity, not a range.
            string a = Normalise(model.Text ?? model.Display);
            string b = Normalise(system.Text ?? system.Display);
            if (!string.Equals(a, b, StringComparison.OrdinalIgnoreCase))
                return Fail(criterion, model, system, $"{model.Display} is not {system.Display}.", specRowId);

            return Pass(criterion, model, system, $"{model.Display} matches {system.Display}.", specRowId);
        }

        /// <summary>
        /// The documented text is split on commas and each item is trimmed. The first item equal to
        /// the model value, ignoring case, passes. Example: "copper" against "Steel, Copper"
        /// passes, while "Cu" fails.
        /// </summary>
        private static CheckOutcome Enumeration(Criterion criterion, CriterionValue model, CriterionValue system, string specRowId)
        {
            // An enumeration is a set of exact values, not a hierarchy.
            string value = Normalise(model.Text ?? model.Display);
            foreach (string candidate in Split(system.Text ?? system.Display))
                if (string.Equals(value, candidate, StringComparison.OrdinalIgnoreCase))
                    return Pass(criterion, model, system,
                        $"{model.Display} is within the documented scope ({system.Display}).", specRowId);

            return Fail(criterion, model, system,
                $"{model.Display} is not within the documented scope ({system.Display}).", specRowId);
        }

        private static CheckOutcome Taxonomy(Criterion criterion, CriterionValue model, CriterionValue system, string specRowId)
        {
            string value = Normalise(model.Text ?? model.Display);
            bool wider = false;
            // Each candidate is tried in order, and the first one that is equal or that covers the
            // model value ends the loop with a pass. That means a later candidate can still pass
            // after an earlier one was indeterminate.
            foreach (string candidate in Split(system.Text ?? system.Display))
            {
                if (string.Equals(value, candidate, StringComparison.OrdinalIgnoreCase))
                    return Pass(criterion, model, system,
                        $"{model.Display} is within the documented scope ({system.Display}).", specRowId);

                // Covers compares the two names within a shared vocabulary. Only True and
                // Indeterminate change anything here, so a False result simply moves on to the
                // next candidate.
                Trilean cover = Covers(value, candidate);
                switch (cover)
                {
                    case Trilean.True:
                        return Pass(criterion, model, system,
                            $"{model.Display} is a {candidate.ToLowerInvariant()}, which is within the " +
                            $"documented scope ({system.Display}).", specRowId);
                    case Trilean.Indeterminate:
                        // Neither equal nor incompatible: the model value is less specific than
                        // what the documentation covers.
                        wider = true;
                        // This break leaves only the switch, not the foreach, so the remaining
                        // candidates are still checked for a match.
                        break;
                }
            }

            // Any candidate that gives Indeterminate outweighs the others giving False, so the result is
            // indeterminate rather than a fail.
            if (wider)
                return Indeterminate(criterion, model, system,
                    $"The documentation is for {system.Display}; the model established only {model.Display}, " +
                    "which does not say whether it is or is not. A person has to establish it.", specRowId);

            // Reached only when no candidate was equal, none covered the model value, and none
            // gave an indeterminate comparison.
            return Fail(criterion, model, system,
                $"{model.Display} is not within the documented scope ({system.Display}).", specRowId);
        }

        /// <summary>
        /// Whether a model value is satisfied by a documented value, across every taxonomy the
        /// model types use. The ruleset addresses a value, not which vocabulary it is written in,
        /// so the engine tries each vocabulary in turn.
        /// </summary>
        private static Trilean Covers(string modelName, string documentedName)
        {
            // Each vocabulary is tried independently. `OpeningShape.Other` is not compared as a
            // shape; it falls through to the other vocabularies.
            if (Enum.TryParse<OpeningShape>(modelName, true, out OpeningShape shape)
                && Enum.TryParse(documentedName, true, out OpeningShape documentedShape)
                && shape != OpeningShape.Other && documentedShape != OpeningShape.Other)
                return ConstructionTaxonomy.Covers(shape, documentedShape);

            // Both names must parse in the same enum to be compared, so a shape on one side and a
            // material on the other never meet. The material families are tried when the shape
            // parse fails on either side, or when either side is OpeningShape.Other.
            if (Enum.TryParse<HostMaterialFamily>(modelName, true, out HostMaterialFamily modelHost)
                && Enum.TryParse(documentedName, true, out HostMaterialFamily documentedHost))
                return ConstructionTaxonomy.Covers(modelHost, documentedHost);

            if (Enum.TryParse<ServiceMaterial>(modelName, true, out ServiceMaterial modelService)
                && Enum.TryParse(documentedName, true, out ServiceMaterial documentedService))
                return ConstructionTaxonomy.Covers(modelService, documentedService);

            // A pair that no vocabulary parses on both sides counts as incompatible. An
            // unrecognised name therefore fails unless another candidate in the list passes.
            return Trilean.False;
        }

        /// <summary>
        /// A null or blank unit counts as millimetres, so a criterion with no unit gets the length
        /// tolerance.
        /// </summary>
        private static bool IsLength(string unit) =>
            string.IsNullOrWhiteSpace(unit) || string.Equals(unit, "mm", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The model side holds the project's required minimum evidence class, and the system side
        /// holds the class the documentation has. If either text is not a defined EvidenceBasis,
        /// the result is indeterminate instead of a fail.
        /// </summary>
        private static CheckOutcome Ordered(Criterion criterion, CriterionValue model, CriterionValue system, string specRowId)
        {
            if (!TryParseBasis(model.Text, out EvidenceBasis required) ||
                !TryParseBasis(system.Text, out EvidenceBasis held))
                return Indeterminate(criterion, model, system,
                    "One of the two values is not a class of evidence this engine knows.", specRowId);

            // A lower underlying value ranks as stronger evidence. For example, a held class of 2
            // against a required class of 1 fails, while equal classes pass.
            if ((int)held > (int)required)
                return Fail(criterion, model, system,
                    $"{system.Display} is weaker than the project's minimum of {model.Display}.", specRowId);

            return Pass(criterion, model, system,
                $"{system.Display} is at least as strong as the project's minimum of {model.Display}.", specRowId);
        }

        private static CheckOutcome Boolean(Criterion criterion, CriterionValue model, CriterionValue system, string specRowId)
        {
            // The model must be a tri-state value that is established either way. A number, a
            // piece of text, or "not established" gives an indeterminate result, never a fail.
            if (model.Kind != CriterionValueKind.TriState)
                return Indeterminate(criterion, model, system, "The model value is not a yes/no.", specRowId);
            if (model.TriState == Trilean.Indeterminate)
                return Indeterminate(criterion, model, system,
                    "The model does not establish this either way.", specRowId);

            // The documented side may be a tri-state value or text. Text is read as yes/true or
            // no/false, ignoring case and surrounding spaces, and anything else counts as not
            // stated.
            var documented = system.Kind == CriterionValueKind.TriState
                ? system.TriState
                : ParseTriState(system.Text ?? system.Display);

            if (documented == Trilean.Indeterminate)
                return Indeterminate(criterion, model, system,
                    "The documentation does not state this either way.", specRowId);

            // At this point both sides are True or False, so a plain inequality is enough to
            // detect a contradiction.
            if (model.TriState != documented)
                return Fail(criterion, model, system,
                    $"The model says {model.Display}; the documentation requires {system.Display}.", specRowId);

            return Pass(criterion, model, system, $"{model.Display} as documented.", specRowId);
        }

        private static CheckOutcome FireRating(Criterion criterion, CriterionValue model, CriterionValue system,
            RulesetSettings settings, string specRowId)
        {
            FireRating required = model.Rating;
            FireRating held = system.Rating;

            // Rating is null on any value that was not built from a fire rating, for example a
            // text or numeric system value. That case is indeterminate, not a fail.
            if (required == null || held == null)
                return Indeterminate(criterion, model, system, "One of the two ratings could not be read.", specRowId);

            // The held rating, from the documentation, is asked whether it meets the required
            // rating, from the model. The comparison goes in that direction.
            Trilean covered = held.Meets(required);

            // Load-bearing capacity, leakage and structural stability are the construction's own
            // criteria, and a penetration seal is not classified for them. Where the model asks for
            // them the seal is compared on the rest alone, and says so, rather than failing a seal
            // on a test it was never put to.
            FireCriteria notEstablished = required.Criteria &
                (FireCriteria.LoadBearing | FireCriteria.Leakage | FireCriteria.StructuralStability);
            // The caveat is added whenever the required rating names any of load-bearing capacity,
            // leakage or structural stability, whatever the verdict turns out to be.
            string caveat = notEstablished == FireCriteria.None
                ? string.Empty
                : $" {BWICCompliance.Core.Model.Values.FireRating.FormatCriteria(notEstablished)} is the construction's own criterion, not one a " +
                  "penetration seal is classified for, so it was not compared.";

            switch (covered)
            {
                // A pass takes the weaker confidence of the two ratings themselves, and this
                // replaces the confidence the Pass helper derived from the two CriterionValues.
                case Trilean.True:
                    return Pass(criterion, model, system,
                        $"{held} covers the required {required}." + caveat, specRowId).AtConfidence(Weakest(required.Confidence, held.Confidence));
                case Trilean.False:
                    return Fail(criterion, model, system,
                        $"{held} does not cover the required {required}." + caveat, specRowId);
                default:
                    return Indeterminate(criterion, model, system,
                        $"{held} against a requirement of {required} — the criteria are not " +
                        "stated on both sides, so whether it is covered cannot be established." + caveat, specRowId);
            }
        }

        private static CheckOutcome Dependency(Criterion criterion, CriterionValue model, CriterionValue system,
            RulesetSettings settings, string specRowId)
        {
            // The documentation governs presence.
            string documented = Normalise(system.Text ?? system.Display);

            // As with Boolean, the model must state presence as an established tri-state value
            // before the documentation's rule can be applied to it.
            if (model.Kind != CriterionValueKind.TriState)
                return Indeterminate(criterion, model, system, "Whether the model has this could not be established.", specRowId);
            if (model.TriState == Trilean.Indeterminate)
                return Indeterminate(criterion, model, system, "The model does not establish this either way.", specRowId);

            bool has = model.TriState == Trilean.True;

            // The documented text is matched, ignoring case, against Required, NotPermitted and
            // Permitted. Required passes only when the model has the thing, NotPermitted passes
            // only when it is absent, and Permitted passes either way.
            if (string.Equals(documented, "Required", StringComparison.OrdinalIgnoreCase))
            {
                if (!has)
                    return Fail(criterion, model, system,
                        "The documentation requires this and the model does not have it.", specRowId);
                return Pass(criterion, model, system, "Present, as the documentation requires.", specRowId);
            }

            if (string.Equals(documented, "NotPermitted", StringComparison.OrdinalIgnoreCase))
            {
                if (!has)
                    return Pass(criterion, model, system, "Absent, as the documentation requires.", specRowId);
                return Fail(criterion, model, system,
                    "The documentation does not permit this and the model has it.", specRowId);
            }

            if (string.Equals(documented, "Permitted", StringComparison.OrdinalIgnoreCase))
                return Pass(criterion, model, system,
                    "The documentation permits either.", specRowId);

            // Any other documented text, including an empty one, leaves presence undecided instead
            // of failing.
            return Indeterminate(criterion, model, system,
                "The documentation says nothing about this, so neither its presence nor its " +
                "absence can be concluded from it.", specRowId);
        }

        // -------------------------------------------------------------------

        private static BoundedSpec AsSpec(CriterionValue value)
        {
            // A range value is used unchanged, and its minimum and maximum may each be open.
            if (value.Kind == CriterionValueKind.Range) return value.Range;
            // Without a number the side states no limit at all. Bound then sees a null limit in
            // either direction, and the open-direction policy decides the result.
            if (value.Number == null) return BoundedSpec.Unbounded;
            // A single documented number is treated as both limits. Example: a system value of 100
            // makes Minimum require at least 100, and Maximum require at most 100.
            return BoundedSpec.Create(value.Number, value.Number);
        }

        private static bool TryParseBasis(string text, out EvidenceBasis basis)
        {
            // The out value is set before any early return, so a false result still leaves basis
            // at the enum's default.
            basis = default(EvidenceBasis);
            if (string.IsNullOrWhiteSpace(text)) return false;

            try
            {
                // Enum.Parse also accepts numeric text, so "99" parses even when no member has
                // that value. IsDefined rejects such numbers, and unknown names throw
                // ArgumentException, which is caught below.
                basis = (EvidenceBasis)Enum.Parse(typeof(EvidenceBasis), text.Trim(), ignoreCase: true);
                return Enum.IsDefined(typeof(EvidenceBasis), basis);
            }
            catch (ArgumentException) { return false; }
        }

        private static Trilean ParseTriState(string text)
        {
            // The text is trimmed and compared ignoring case, so " YES " reads as True. An empty
            // or null text reads as Indeterminate.
            string value = Normalise(text);
            if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase)) return Trilean.True;
            if (string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase)) return Trilean.True;
            if (string.Equals(value, "false", StringComparison.OrdinalIgnoreCase)) return Trilean.False;
            if (string.Equals(value, "no", StringComparison.OrdinalIgnoreCase)) return Trilean.False;
            return Trilean.Indeterminate;
        }

        private static IEnumerable<string> Split(string value)
        {
            // Every comma-separated item is trimmed, empty items included. Example: "Steel,
            // ,Copper" yields "Steel", "" and "Copper".
            foreach (string item in value.Split(','))
                yield return Normalise(item);
        }

        private static string Normalise(string value) => (value ?? string.Empty).Trim();

        /// <summary>
        /// Up to three decimals with the invariant culture, and the unit is appended after a space
        /// when given. Example: 12.5 with "mm" gives "12.5 mm", and 1.23456 with no unit gives
        /// "1.235".
        /// </summary>
        private static string Format(double value, string unit) =>
            value.ToString("0.###", CultureInfo.InvariantCulture) + (string.IsNullOrEmpty(unit) ? string.Empty : " " + unit);

        /// <summary>
        /// The lower ParseConfidence value is taken as the weaker one, and ties return the right
        /// argument.
        /// </summary>
        private static ParseConfidence Weakest(ParseConfidence left, ParseConfidence right) =>
            left < right ? left : right;

        /// <summary>
        /// A pass carries the weaker of the two sides' confidences, so a well-read model value
        /// cannot hide a poorly-read documented one.
        /// </summary>
        private static CheckOutcome Pass(Criterion criterion, CriterionValue model, CriterionValue system,
            string message, string specRowId) =>
            CheckOutcome.Pass(criterion.Id, criterion.Label, model.Display, system.Display, message,
                criterion.ReasonCode, Weakest(model.Confidence, system.Confidence), specRowId, criterion.ModelPath);

        /// <summary>
        /// Only failures built here use the criterion's own message. The violation and
        /// missing-value failures are built directly and keep their own text. Example: with
        /// "{model} exceeds {system}", a model of "120 mm" and a system of "100 mm" read "120 mm
        /// exceeds 100 mm".
        /// </summary>
        private static CheckOutcome Fail(Criterion criterion, CriterionValue model, CriterionValue system,
            string message, string specRowId) =>
            // The ruleset may carry a message for this criterion, with its own tokens; where it
            // does not, the evaluator's reading of what failed is used.
            CheckOutcome.Fail(criterion.Id, criterion.Label, model.Display, system.Display,
                criterion.FailMessage == null
                    ? message
                    : criterion.FailMessage.Replace("{model}", model.Display).Replace("{system}", system.Display),
                criterion.ReasonCode, Weakest(model.Confidence, system.Confidence), specRowId, criterion.ModelPath);

        /// <summary>
        /// Every indeterminate outcome from the operators carries NotFound, whatever confidence the
        /// two input values had.
        /// </summary>
        private static CheckOutcome Indeterminate(Criterion criterion, CriterionValue model, CriterionValue system,
            string message, string specRowId) =>
            CheckOutcome.Indeterminate(criterion.Id, criterion.Label, model.Display, system.Display, message,
                criterion.ReasonCode, ParseConfidence.NotFound, specRowId, criterion.ModelPath);
    }

    internal static class CheckOutcomeExtensions
    {
        /// <summary>
        /// Builds a new outcome that copies every field of the original except confidence, which is
        /// replaced by the given value.
        /// </summary>
        public static CheckOutcome AtConfidence(this CheckOutcome outcome, ParseConfidence confidence) =>
            new CheckOutcome(outcome.CriterionId, outcome.Label, outcome.Verdict, outcome.ModelValue,
                outcome.SystemValue, outcome.Message, outcome.ReasonCode, confidence, outcome.SpecRowId, outcome.ModelPath);
    }
}
