using System;
using System.Collections.Generic;
using System.Globalization;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Rules;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Services;
using BWICCompliance.Rules.Evaluation;

namespace BWICCompliance.Rules.Matching
{
    /// <summary>
    /// Decides, before any tested system is looked at, whether an opening's model carries the facts
    /// the ruleset requires (<see cref="Ruleset.RequiredData"/>), and what the ruleset makes of the
    /// opening while one is missing.
    /// </summary>
    /// <remarks>
    /// A fact about a service is required of every service assessed in the opening, and does not
    /// apply to an opening with none. A fact whose condition does not hold, or whose requirement is
    /// to be skipped when missing, is not needed. A fact read with interpretation or an assumption
    /// (below <see cref="ParseConfidence.Normalized"/>) counts as present but worked out rather than
    /// stated.
    /// </remarks>
    public static class DataCompletenessGate
    {
        /// <summary>What the model of this opening holds of the facts the ruleset requires.</summary>
        public static DataCompleteness Evaluate(PenetrationAssessmentContext context, Ruleset ruleset)
        {
            if (context is null) throw new ArgumentNullException(nameof(context));
            if (ruleset is null) throw new ArgumentNullException(nameof(ruleset));

            var supplied = new List<string>();
            var derived = new List<string>();
            var missing = new List<string>();
            var excluded = new List<string>();
            var sources = new Dictionary<string, string>(StringComparer.Ordinal);
            var status = (ComplianceStatus?)null;

            var services = ServiceGrouping.Assessable(context.Configuration.OccupyingPenetrations);

            foreach (var datum in ruleset.RequiredData)
            {
                var field = datum.Field;
                // The same field listed twice is judged once.
                if (supplied.Contains(field) || derived.Contains(field) || missing.Contains(field) || excluded.Contains(field))
                {
                    continue;
                }

                var perService = field.StartsWith("service.", StringComparison.Ordinal);
                if (perService && services.Count == 0)
                {
                    excluded.Add(field);
                    continue;
                }

                // Opening and host facts are read once; a service fact once per service.
                var subjects = new List<ModelSubject>();
                if (perService)
                {
                    foreach (var penetration in services) subjects.Add(new ModelSubject(context, penetration));
                }
                else
                {
                    subjects.Add(new ModelSubject(context, null));
                }

                var absent = new List<string>();
                var inferred = new List<string>();
                var applies = false;
                foreach (var subject in subjects)
                {
                    if (!Applicability.Holds(datum.AppliesWhen, subject)) continue;
                    applies = true;

                    var value = ValuePaths.ResolveModel(field, subject);
                    var where = perService ? Describe(subject.Penetration) + ": " : string.Empty;
                    // A yes/no the model leaves unestablished is no more carried than a blank value.
                    if (value.IsMissing || (value.Kind == CriterionValueKind.TriState && value.TriState == Trilean.Indeterminate))
                    {
                        absent.Add(where + value.Display);
                    }
                    else if (value.Confidence < ParseConfidence.Normalized)
                    {
                        inferred.Add(where + value.Display + " (read with " + value.Confidence.ToString().ToLowerInvariant() + " confidence)");
                    }
                }

                // Skipping the requirement, or one that cannot apply, makes the fact unnecessary
                // for this opening rather than missing.
                if (!applies || (absent.Count > 0 && IsWaived(datum.OnMissing)))
                {
                    excluded.Add(field);
                }
                else if (absent.Count > 0)
                {
                    missing.Add(field);
                    sources[field] = string.Join("; ", absent.ToArray());
                    status = Stricter(status, StatusFor(datum.OnMissing));
                }
                else if (inferred.Count > 0)
                {
                    derived.Add(field);
                    sources[field] = string.Join("; ", inferred.ToArray());
                }
                else
                {
                    supplied.Add(field);
                }
            }

            return new DataCompleteness(supplied, derived, missing, excluded, sources,
                status ?? ComplianceStatus.InsufficientData);
        }

        private static bool IsWaived(MissingBehaviour behaviour)
        {
            return behaviour == MissingBehaviour.Skip || behaviour == MissingBehaviour.NotApplicable;
        }

        /// <summary>What the ruleset's word for a missing fact makes of the opening.</summary>
        private static ComplianceStatus StatusFor(MissingBehaviour behaviour)
        {
            switch (behaviour)
            {
                case MissingBehaviour.Fail: return ComplianceStatus.NonCompliant;
                case MissingBehaviour.InsufficientData: return ComplianceStatus.InsufficientData;
                // Review, and any behaviour added later, sends the opening to a person.
                default: return ComplianceStatus.ReviewRequired;
            }
        }

        /// <summary>
        /// The stricter of two statuses: a stated failure over insufficient data, and either over
        /// review, as <see cref="BWICCompliance.Rules.Serialisation.RulesetInheritance"/> ranks the words.
        /// </summary>
        private static ComplianceStatus Stricter(ComplianceStatus? current, ComplianceStatus next)
        {
            if (current is null) return next;
            return Rank(next) > Rank(current.Value) ? next : current.Value;
        }

        private static int Rank(ComplianceStatus status)
        {
            switch (status)
            {
                case ComplianceStatus.NonCompliant: return 3;
                case ComplianceStatus.InsufficientData: return 2;
                default: return 1;
            }
        }

        /// <summary>Which service a fact was read from, so whoever fixes the model finds it.</summary>
        private static string Describe(Penetration penetration)
        {
            var service = penetration.Service;
            return LibraryRowProjector.Words(service.Type) + " "
                + service.Ref.Id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
