using System;
using System.Collections.Generic;
using System.Globalization;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Rules;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Services;
using BWICCompliance.Rules.Advice;

namespace BWICCompliance.Rules.Matching
{
    /// <summary>
    /// Turns what the assessment found into one of the five statuses, with the reason and the code
    /// the route-to-compliance advice keys on.
    /// </summary>
    /// <remarks>
    /// <para>In order: missing required data decides first, as the ruleset says (Review Required,
    /// Insufficient Data or Outside Tested Scope); then an opening no system was considered for has
    /// No Tested System Found.</para>
    /// <para>A covering system is a match only when it can be relied on without a person: a system
    /// that is not verified, approved and evidenced, geometry that was not proven
    /// (<see cref="RulesetSettings.UnprovenGeometryPolicy"/>), or a passing check read below
    /// <see cref="RulesetSettings.MinimumConfidenceForAutomaticMatch"/> each send it for review,
    /// unless the project's <see cref="AssessmentPolicy.AcceptedConfidence"/> accepts that
    /// confidence: the match then stands, its reason names the values accepted and its code is
    /// <see cref="FailureCauses.MatchesTestedSystemLoweredConfidence"/>.</para>
    /// <para>With no covering system, the nearest candidate's checks decide: a failed check puts the
    /// opening Outside Tested Scope, since every candidate ranked after it failed at least as much;
    /// otherwise what was left unanswered sends it for review. A failure that concerns only the
    /// standing of the system's evidence is not a coverage gap, so it is sent for review too.</para>
    /// </remarks>
    public static class ResultClassifier
    {
        /// <summary>The failure causes that say a system fits the opening but is not ready to rely on.</summary>
        private static readonly HashSet<string> Standing = new HashSet<string>(StringComparer.Ordinal)
        {
            FailureCauses.SystemNotVerified,
            FailureCauses.DemoData,
            FailureCauses.AiExtractedUnverified,
            FailureCauses.EngineeringJudgement,
            FailureCauses.ApprovalStale,
            FailureCauses.NoEvidence,
        };

        /// <summary>
        /// The opening-level result.
        /// </summary>
        /// <param name="context">The opening assessed.</param>
        /// <param name="completeness">What the model holds of the facts the ruleset requires.</param>
        /// <param name="match">The best system that covers the opening, or null when none does.</param>
        /// <param name="checks">The checks of the covering system, or of the nearest one when none covers.</param>
        /// <param name="settings">The ruleset's settings.</param>
        /// <param name="consideredCandidateCount">How many systems were weighed.</param>
        public static ComplianceResult Classify(
            PenetrationAssessmentContext context,
            DataCompleteness completeness,
            TestedSystem? match,
            IReadOnlyList<CheckOutcome>? checks,
            RulesetSettings settings,
            int consideredCandidateCount)
        {
            if (context is null) throw new ArgumentNullException(nameof(context));
            if (completeness is null) throw new ArgumentNullException(nameof(completeness));
            if (settings is null) throw new ArgumentNullException(nameof(settings));
            checks = checks ?? Array.Empty<CheckOutcome>();
            var openingId = context.OpeningId;

            // Nothing was compared, so no check is reported.
            if (!completeness.IsSufficientForMatching)
            {
                return new ComplianceResult(openingId, completeness.StatusWhileMissing,
                    "The model does not carry what the ruleset needs before any tested system is compared: "
                    + string.Join(", ", Named(completeness.Missing)) + ".",
                    FailureCauses.ModelDataMissing);
            }

            if (consideredCandidateCount <= 0)
            {
                return new ComplianceResult(openingId, ComplianceStatus.NoTestedSystemFound,
                    "No tested system in the library is available for this opening's services and host, so nothing "
                    + "could be compared.",
                    FailureCauses.NoSystemForServiceType, checks);
            }

            return match is null
                ? ForNearest(openingId, checks, consideredCandidateCount)
                : ForMatch(context, openingId, match, checks, settings);
        }

        /// <summary>A covering system: a match, unless something about it needs a person.</summary>
        private static ComplianceResult ForMatch(PenetrationAssessmentContext context, string openingId,
            TestedSystem match, IReadOnlyList<CheckOutcome> checks, RulesetSettings settings)
        {
            var name = Name(match);

            var standing = StandingOf(match);
            if (standing != null)
            {
                return new ComplianceResult(openingId, ComplianceStatus.ReviewRequired,
                    name + " covers this opening, but it cannot be relied on without a person. "
                    + (match.DescribeUnavailability() ?? "It cites no evidence document, so nothing in it can be checked against a source."),
                    standing, checks);
            }

            // UnprovenGeometryPolicy has one reading, ReviewRequired, and it applies to any value:
            // an opening is never called a match on geometry nobody established.
            var unproven = UnprovenGeometry(context);
            if (unproven.Count > 0)
            {
                return new ComplianceResult(openingId, ComplianceStatus.ReviewRequired,
                    name + " covers this opening as modelled, but the geometry was not proven for "
                    + string.Join("; ", unproven.ToArray()) + ". Unproven geometry is sent for review.",
                    FailureCauses.GeometryUnresolved, checks);
            }

            // Only a pass rests on what was read; a check that did not apply compared nothing.
            var accepted = new List<string>();
            foreach (var check in checks)
            {
                if (check.Verdict != CheckVerdict.Pass || check.Confidence >= settings.MinimumConfidenceForAutomaticMatch) continue;
                // False while the project accepts nothing below the ruleset (no accepted confidence).
                if (check.Confidence >= context.Policy.AcceptedConfidence)
                {
                    accepted.Add(Label(check) + " (" + check.ModelValue + ", " + Words(check.Confidence) + ")");
                    continue;
                }

                return new ComplianceResult(openingId, ComplianceStatus.ReviewRequired,
                    name + " covers this opening, but " + Label(check) + " (" + check.ModelValue + ") was read with "
                    + Words(check.Confidence) + " confidence, below the " + Words(settings.MinimumConfidenceForAutomaticMatch)
                    + " this ruleset needs for a match without a person.",
                    FailureCauses.ConfidenceBelowThreshold, checks);
            }

            var passed = new CheckTally(checks).Passed;
            return new ComplianceResult(openingId, ComplianceStatus.Compliant,
                "Matches " + name + ": all " + passed.ToString(CultureInfo.InvariantCulture)
                + (passed == 1 ? " check that applies passed." : " checks that apply passed.")
                + (accepted.Count == 0 ? string.Empty
                    : " This project accepts values read below the " + Words(settings.MinimumConfidenceForAutomaticMatch)
                      + " confidence this ruleset needs: " + string.Join("; ", accepted.ToArray()) + "."),
                accepted.Count == 0 ? null : FailureCauses.MatchesTestedSystemLoweredConfidence, checks);
        }

        /// <summary>No covering system: the nearest candidate's checks say why.</summary>
        private static ComplianceResult ForNearest(string openingId, IReadOnlyList<CheckOutcome> checks, int considered)
        {
            CheckOutcome? scope = null;
            CheckOutcome? standing = null;
            CheckOutcome? open = null;
            var failed = 0;
            foreach (var check in checks)
            {
                if (check.Verdict == CheckVerdict.Fail)
                {
                    failed++;
                    if (Standing.Contains(check.ReasonCode ?? string.Empty)) standing = standing ?? check;
                    else scope = scope ?? check;
                }
                else if (check.Verdict == CheckVerdict.Indeterminate)
                {
                    open = open ?? check;
                }
            }

            var systems = Count(considered, "system");
            if (scope != null)
            {
                return new ComplianceResult(openingId, ComplianceStatus.NonCompliant,
                    "Outside the tested scope of the " + systems + " considered: the nearest fails "
                    + Count(failed, "check") + ". " + Label(scope) + ": " + scope.Message,
                    CodeOf(scope), checks);
            }

            if (standing != null)
            {
                return new ComplianceResult(openingId, ComplianceStatus.ReviewRequired,
                    "The nearest of the " + systems + " considered fits this opening but is not ready to rely on: "
                    + Label(standing) + ": " + standing.Message,
                    CodeOf(standing), checks);
            }

            if (open != null)
            {
                return new ComplianceResult(openingId, ComplianceStatus.ReviewRequired,
                    "Nothing failed against the nearest of the " + systems + " considered, but a person has to settle "
                    + Label(open) + ": " + open.Message,
                    CodeOf(open), checks);
            }

            // Every check was left out or did not apply: nothing was found either way.
            return new ComplianceResult(openingId, ComplianceStatus.ReviewRequired,
                "No check of the ruleset applied to this opening, so none of the " + systems
                + " considered was shown to cover it.",
                null, checks);
        }

        /// <summary>
        /// The cause a check reports under, as the advice reads it: an unanswered fire-rating check
        /// is one that could not be compared, and a code the engine does not know is another failure.
        /// </summary>
        private static string CodeOf(CheckOutcome check)
        {
            if (check.Verdict == CheckVerdict.Indeterminate
                && string.Equals(check.ReasonCode, FailureCauses.FireRatingNotCovered, StringComparison.Ordinal))
            {
                return FailureCauses.FireRatingIndeterminate;
            }

            return check.ReasonCode != null && FailureCauses.IsKnown(check.ReasonCode)
                ? check.ReasonCode
                : FailureCauses.OtherCriterionFailed;
        }

        /// <summary>
        /// Why a covering system cannot be relied on without a person, as a cause code, or null when
        /// it can. The order follows <see cref="TestedSystem.DescribeUnavailability"/>, so the code and
        /// the words given name the same reason.
        /// </summary>
        private static string? StandingOf(TestedSystem system)
        {
            if (system.IsDemoData) return FailureCauses.DemoData;
            if (!TestedSystemLifecycle.IsMatchable(system.LifecycleState)) return FailureCauses.SystemNotVerified;
            if (system.DataProvenance == DataProvenance.AiExtractedUnverified) return FailureCauses.AiExtractedUnverified;
            if (!TestedSystemHash.MatchesApproval(system)) return FailureCauses.ApprovalStale;
            if (system.EvidenceBasis == EvidenceBasis.EngineeringJudgement) return FailureCauses.EngineeringJudgement;
            if (system.Evidence.Count == 0) return FailureCauses.NoEvidence;
            return null;
        }

        /// <summary>
        /// The services assessed in the opening whose geometry was not established: only a bounding
        /// box was hit, the test failed, or whether the service passes right through is unknown.
        /// </summary>
        private static List<string> UnprovenGeometry(PenetrationAssessmentContext context)
        {
            var unproven = new List<string>();
            foreach (var penetration in ServiceGrouping.Assessable(context.Configuration.OccupyingPenetrations))
            {
                if (penetration.Outcome != IntersectionOutcome.BoundingBoxOnly
                    && penetration.Outcome != IntersectionOutcome.GeometryFailed
                    && penetration.PassesFullyThrough != Trilean.Indeterminate) continue;

                var service = penetration.Service;
                unproven.Add(LibraryRowProjector.Words(service.Type) + " "
                    + service.Ref.Id.ToString(CultureInfo.InvariantCulture)
                    + (penetration.Diagnostic == null ? string.Empty : " (" + penetration.Diagnostic + ")"));
            }
            return unproven;
        }

        private static string Name(TestedSystem system) =>
            (string.IsNullOrWhiteSpace(system.SystemReference) ? system.Id : system.SystemReference)
            + " — " + system.Title;

        private static string Label(CheckOutcome check) =>
            string.IsNullOrWhiteSpace(check.Label) ? check.CriterionId : check.Label!;

        private static string Words(ParseConfidence confidence) => confidence.ToString().ToLowerInvariant();

        private static string Count(int count, string noun) =>
            count.ToString(CultureInfo.InvariantCulture) + " " + noun + (count == 1 ? string.Empty : "s");

        private static IEnumerable<string> Named(IReadOnlyList<string> facts)
        {
            foreach (var fact in facts) if (!string.IsNullOrWhiteSpace(fact)) yield return fact;
        }
    }
}
