using System;
using System.Collections.Generic;
using System.Linq;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Rules.Evaluation;

namespace BWICCompliance.Rules.Advice
{
    /// <summary>
    /// Turns a verdict into the <see cref="RouteToComplianceAdvice"/> the panel renders.
    /// <para>Completeness first, matching (with its near misses) then advice. None of it
    /// consults an AI.</para>
    /// </summary>
    public sealed class RouteToComplianceEngine
    {
        private readonly AdviceCatalogue _catalogue;

        public RouteToComplianceEngine(AdviceCatalogue catalogue)
        {
            _catalogue = catalogue ?? throw new ArgumentNullException(nameof(catalogue));
        }

        /// <summary>
        /// Builds the advice for a not-compliant (or indeterminate) verdict.
        /// <para>Returns <see cref="RouteToComplianceAdvice.None"/> for a compliant one, so the
        /// common case does no work at all.</para>
        /// </summary>
        public RouteToComplianceAdvice Advise(
            ComplianceResult result,
            MatchOutcome match,
            DataCompleteness completeness)
        {
            // completeness is not checked here; null means the completeness prerequisite is
            // skipped.
            if (result == null) { throw new ArgumentNullException(nameof(result)); }
            if (match == null)  { throw new ArgumentNullException(nameof(match)); }

            // Any status other than Compliant goes on to build advice, including indeterminate.
            if (result.Status == ComplianceStatus.Compliant)
            {
                return RouteToComplianceAdvice.None;
            }

            var causes = new List<FailureCause>();

            // Prerequisite one: the model owes us facts it does not carry. Nothing about the
            // library has been measured yet, so no system is blamed.
            if (completeness != null && !completeness.IsSufficientForMatching)
            {
                // When there is no description of sources, only Describe() is shown, with no empty
                // heading.
                string sources = completeness.DescribeSources();
                causes.Add(new FailureCause(
                    causeCode:    FailureCauses.ModelDataMissing,
                    explanation:  "The model does not carry everything the ruleset needs to assess this opening.",
                    candidateCount: 0,
                    exampleDetail: string.IsNullOrEmpty(sources)
                        ? completeness.Describe()
                        : completeness.Describe() + Environment.NewLine + Environment.NewLine +
                          "Where each of these comes from:" + Environment.NewLine + sources));

                // Still advice-shaped: the action is offered from the cause, not from a matched system.
                return Build(causes, match);
            }

            // Prerequisite two: candidates the library's standing put out of play.
            if (match.Excluded.Count > 0)
            {
                // Exclusion causes are added before the considered-count check, so they still
                // appear alongside NoSystemForServiceType.
                causes.AddRange(Excluded(match));
            }

            // Prerequisite three: nothing in the library fits this service on this host.
            if (match.ConsideredCount == 0)
            {
                causes.Add(new FailureCause(
                    causeCode:    FailureCauses.NoSystemForServiceType,
                    explanation:  "The library contains no system for this service and host, so there was nothing to measure against.",
                    candidateCount: 0,
                    exampleDetail: null));

                return Build(causes, match);
            }

            // Otherwise the causes are exactly the configuration-fit checks that did not pass.
            causes.AddRange(FromChecks(match));

            // If no check blocked, the advice must still be non-empty and agree with the
            // verdict, so fall back to the result's own cause.
            if (causes.Count == 0)
            {
                // An unknown reason code is mapped to OtherCriterionFailed so that the catalogue
                // can always be looked up by a known cause.
                causes.Add(new FailureCause(
                    causeCode: FailureCauses.IsKnown(result.ReasonCode)
                        ? result.ReasonCode
                        : FailureCauses.OtherCriterionFailed,
                    explanation: result.Reason,
                    candidateCount: match.ConsideredCount,
                    exampleDetail: null));
            }

            return Build(causes, match);
        }

        // -----------------------------------------------------------------
        // Causes
        // -----------------------------------------------------------------

        /// <summary>
        /// One cause per distinct reason one or more candidates failed, counted across the
        /// candidates that reached that check.
        /// </summary>
        private static IEnumerable<FailureCause> FromChecks(MatchOutcome match)
        {
            // affected counts candidates per cause; examples keeps the first blocking check met
            // for each cause, in candidate order.
            var affected = new Dictionary<string, int>(StringComparer.Ordinal);
            var examples = new Dictionary<string, CheckOutcome>(StringComparer.Ordinal);

            foreach (CandidateMatch candidate in match.Candidates)
            {
                // A cause counts a candidate once even if two checks map to it.
                var seenHere = new HashSet<string>(StringComparer.Ordinal);

                foreach (CheckOutcome check in candidate.Checks)
                {
                    if (!check.Blocks)
                    {
                        continue;
                    }

                    string cause = CauseFor(check);
                    // If two checks on one candidate map to the same cause, the candidate is
                    // counted once and the first check is kept.
                    if (!seenHere.Add(cause))
                    {
                        continue;
                    }

                    // For example, three candidates blocked on size out of five considered gives
                    // ServiceSizeOutOfRange = 3, summarised as "3 of 5".
                    affected[cause] = affected.TryGetValue(cause, out int n) ? n + 1 : 1;
                    if (!examples.ContainsKey(cause))
                    {
                        examples[cause] = check;
                    }
                }
            }

            var list = new List<FailureCause>();
            foreach (KeyValuePair<string, int> entry in affected)
            {
                CheckOutcome example = examples[entry.Key];
                list.Add(new FailureCause(
                    causeCode:      entry.Key,
                    explanation:    Summarise(entry.Key, entry.Value, match.ConsideredCount, example),
                    candidateCount: entry.Value,
                    exampleDetail:  example.Message));
            }

            // Most widespread first.
            list.Sort((left, right) => right.CandidateCount.CompareTo(left.CandidateCount));
            return list;
        }

        /// <summary>
        /// The cause for a check that blocks.
        /// <para>Most checks already carry the catalogue's cause code in
        /// <see cref="CheckOutcome.ReasonCode"/>. A fire rating that could not be compared at all
        /// is not "the systems are rated too low", and saying so would give the specifier the
        /// wrong advice, so that case is told apart.</para>
        /// </summary>
        private static string CauseFor(CheckOutcome check)
        {
            // Only an indeterminate fire-rating check is recoded; a failed one keeps
            // FireRatingNotCovered.
            if (check.Verdict == CheckVerdict.Indeterminate &&
                string.Equals(check.ReasonCode, FailureCauses.FireRatingNotCovered, StringComparison.Ordinal))
            {
                return FailureCauses.FireRatingIndeterminate;
            }

            return FailureCauses.IsKnown(check.ReasonCode)
                ? check.ReasonCode
                : FailureCauses.OtherCriterionFailed;
        }

        /// <summary>
        /// Says what a cause is, rather than what one candidate's failure happened to be -- several
        /// candidates failed on it, and the specifier needs the rule, not an instance of it.
        /// </summary>
        private static string Summarise(string cause, int affected, int considered, CheckOutcome example)
        {
            // For example, affected 4 and considered 4 reads "every system considered"; affected 2
            // and considered 5 reads "2 of 5 systems considered". With zero considered, the count
            // form is always used.
            string spread = affected >= considered && considered > 0
                ? "every system considered"
                : $"{affected} of {considered} systems considered";

            switch (cause)
            {
                case FailureCauses.ServiceSizeOutOfRange:
                    return "The service size falls outside the documented range of " + spread + ".";
                case FailureCauses.HostConstructionNotCovered:
                    return "No documented host construction in " + spread + " matches this wall or floor.";
                case FailureCauses.HostThicknessOutOfRange:
                    return "The host thickness falls outside the documented range of " + spread + ".";
                case FailureCauses.AnnularGapOutOfRange:
                    return "The gap between the service and the edge of the opening falls outside the " +
                           "documented range of " + spread + ".";
                case FailureCauses.OpeningSizeOutOfRange:
                    return "The opening is outside the size " + spread + " documents.";
                case FailureCauses.FireRatingNotCovered:
                    return "The required fire rating exceeds the documented rating of " + spread + ".";
                case FailureCauses.FireRatingIndeterminate:
                    return "The fire rating could not be compared: the criteria are not stated on both " +
                           "sides, so whether it is covered cannot be established.";
                case FailureCauses.InsulationNotCovered:
                    return "The insulation arrangement is outside what " + spread + " documents.";
                case FailureCauses.MultiServiceNotCovered:
                    return "Nothing in " + spread + " is documented for this number of services in one opening.";
                case FailureCauses.GeometryUnresolved:
                    // A prerequisite, not a coverage gap: advice must say the geometry is the fault,
                    // or the first fix offered is the wrong one.
                    return "The penetration geometry could not be confirmed, so what actually passes " +
                           "through this opening is not established.";
                case FailureCauses.InsufficientEvidence:
                    return "Systems that would otherwise apply are not verified, or their evidence is below " +
                           "this project's minimum (" + spread + ").";
                default:
                    // Causes with no wording of their own fall back to the example check's label
                    // and message, so that text reflects a single candidate.
                    return example.Label + " did not pass against " + spread + ". " + example.Message;
            }
        }

        /// <summary>Causes from candidates the library excluded by standing, not by measurement.</summary>
        private static IEnumerable<FailureCause> Excluded(MatchOutcome match)
        {
            var byCode = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (ExcludedCandidate exclusion in match.Excluded)
            {
                // Exclusion codes are counted as they stand and are not checked against IsKnown,
                // so an unknown code finds no advice.
                byCode[exclusion.ReasonCode] = byCode.TryGetValue(exclusion.ReasonCode, out int n) ? n + 1 : 1;
            }

            var list = new List<FailureCause>();
            foreach (KeyValuePair<string, int> entry in byCode)
            {
                list.Add(new FailureCause(
                    causeCode:    entry.Key,
                    explanation:  entry.Key == FailureCauses.ManufacturerNotApproved
                        ? $"{entry.Value} system(s) cover this configuration but their manufacturers " +
                          "are not approved on this project."
                        : $"{entry.Value} system(s) were excluded by this project's evidence policy.",
                    candidateCount: entry.Value,
                    exampleDetail:  null));
            }
            return list;
        }

        // -----------------------------------------------------------------
        // Assembly
        // -----------------------------------------------------------------

        private RouteToComplianceAdvice Build(List<FailureCause> causes, MatchOutcome match)
        {
            var actions = new List<SuggestedAction>();
            var seen = new HashSet<string>(StringComparer.Ordinal);

            // Actions, in cause order. An action appears once even when two causes share it.
            foreach (FailureCause cause in causes)
            {
                // Causes with no catalogue entry contribute no actions but remain among the
                // causes.
                foreach (SuggestedAction action in _catalogue.For(cause.Code))
                {
                    // Deduplicated by action code, so the first cause to offer an action fixes
                    // where it sits in the list.
                    if (seen.Add(action.ActionCode))
                    {
                        actions.Add(action);
                    }
                }
            }

            // At most three near misses are passed on, whatever the number of causes.
            return new RouteToComplianceAdvice(causes, actions, match.NearMisses(3));
        }
    }
}
