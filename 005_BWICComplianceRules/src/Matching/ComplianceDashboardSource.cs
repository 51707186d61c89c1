using System;
using System.Collections.Generic;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Rules.Matching
{
    /// <summary>
    /// Projects a finished run onto the dashboard's input, so the counters, the report and the
    /// dashboard all read one set of assessed openings rather than each computing their own from the
    /// same results.
    /// </summary>
    /// <remarks>
    /// A function rather than a service: the projection holds no state and needs nothing injected.
    /// Each opening keeps its result, its covering and nearest systems, its advice and every
    /// alternative.
    /// </remarks>
    public static class ComplianceDashboardSource
    {
        /// <summary>
        /// One calculation of the dashboard and its numbers, from the run itself.
        /// </summary>
        /// <remarks>
        /// The dashboard is a pure projection of the run's assessments and its context, so nothing
        /// else needs supplying to it.
        /// </remarks>
        public static ComplianceDashboard Build(
            ComplianceRunResult run,
            DashboardFilter? filter = null,
            LibraryNames? names = null)
        {
            if (run is null) throw new System.ArgumentNullException(nameof(run));

            // The dashboard, its register context and the per-opening projection all derive from
            // the same run, so their numbers agree.
            return DashboardBuilder.Build(
                Project(run), filter, names, ContextOf(run));
        }

        /// <summary>
        /// Each opening of the run as the dashboard reports it, in held order.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<AssessedOpening> Project(ComplianceRunResult run)
        {
            if (run is null) throw new System.ArgumentNullException(nameof(run));

            var projected = new List<AssessedOpening>(run.Assessments.Count);
            foreach (var assessment in run.Assessments)
            {
                projected.Add(new AssessedOpening(
                    assessment.Configuration,
                    assessment.Result,
                    Covering(assessment),
                    assessment.Advice,
                    Alternatives(assessment),
                    Nearest(assessment)));
            }

            return projected;
        }

        private static System.Collections.Generic.IReadOnlyList<string> Alternatives(OpeningAssessment assessment)
        {
            var alternatives = new List<string>();
            foreach (var other in assessment.Match.AlsoCover)
            {
                // The system reference is preferred; the identifier stands in when the reference
                // is null, empty or whitespace.
                alternatives.Add(
                    (string.IsNullOrWhiteSpace(other.System.SystemReference)
                        ? other.System.Id
                        : other.System.SystemReference)
                    + " — " + other.System.Title);
            }

            return alternatives;
        }

        /// <summary>
        /// The run's own context for the register — what was assessed, against what, and when — so the
        /// report can be stamped with it rather than being offered without one.
        /// </summary>
        public static RunContext ContextOf(
            ComplianceRunResult run, AssessmentSettings? acceptance = null)
        {
            if (run is null) throw new System.ArgumentNullException(nameof(run));
            return new RunContext(run.Ruleset?.Reference, run.Versions, run.ReusedCount, acceptance);
        }

        /// <summary>The closest matched system, satisfied or not — what a rejection names.</summary>
        private static BWICCompliance.Core.Model.Library.TestedSystem? Nearest(OpeningAssessment assessment)
        {
            // The constructor of the assessment rejects a null match, so this branch only guards
            // the projection itself.
            if (assessment.Match is null)
            {
                return null;
            }

            if (assessment.Match.Best is not null)
            {
                return assessment.Match.Best.System;
            }

            // With no best system the first candidate is named as nearest, so a rejection can
            // still point at the closest system; an empty candidate list gives null.
            return assessment.Match.Candidates.Count > 0 ? assessment.Match.Candidates[0].System : null;
        }

        /// <summary>The system proven to cover, if any.</summary>
        private static BWICCompliance.Core.Model.Library.TestedSystem? Covering(OpeningAssessment assessment)
        {
            // Null when no system was proven to cover, unlike the nearest system, which can fall
            // back to a candidate.
            return assessment.Match?.Best?.System;
        }
    }
}
