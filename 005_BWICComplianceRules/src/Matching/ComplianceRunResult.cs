using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Rules;

namespace BWICCompliance.Rules.Matching
{
    /// <summary>
    /// The assessments of a run, with the ruleset and versions they were made under and a count of
    /// openings per status.
    /// </summary>
    public sealed class ComplianceRunResult
    {
        /// <summary>Creates the run result and counts its assessments by status.</summary>
        public ComplianceRunResult(
            IReadOnlyList<OpeningAssessment>? assessments,
            Ruleset? ruleset,
            VersionStamp? versions,
            int reusedCount)
        {
            // A null list is treated as an empty run, giving a total and every count of zero.
            Assessments = assessments ?? Array.Empty<OpeningAssessment>();
            Ruleset = ruleset;
            Versions = versions;
            ReusedCount = reusedCount;

            foreach (var assessment in Assessments)
            {
                switch (assessment.Result.Status)
                {
                    case ComplianceStatus.Compliant:
                        Matched++;
                        break;
                    case ComplianceStatus.ReviewRequired:
                        ReviewRequired++;
                        break;
                    case ComplianceStatus.NonCompliant:
                        OutsideScope++;
                        break;
                    case ComplianceStatus.NoTestedSystemFound:
                        NoTestedSystem++;
                        break;
                    // Any status not named above, including one added later, is counted as
                    // insufficient data, so the five counts always sum to the total.
                    default:
                        InsufficientData++;
                        break;
                }
            }
        }

        /// <summary>Every opening of the run, in held order.</summary>
        public IReadOnlyList<OpeningAssessment> Assessments { get; }

        /// <summary>The ruleset the run was assessed against.</summary>
        public Ruleset? Ruleset { get; }

        /// <summary>The versions stamped on the run's results, if any.</summary>
        public VersionStamp? Versions { get; }

        /// <summary>How many openings re-used the outcome of an identical configuration.</summary>
        public int ReusedCount { get; }

        /// <summary>Openings matched to a tested system.</summary>
        public int Matched { get; }

        /// <summary>Openings that need review.</summary>
        public int ReviewRequired { get; }

        /// <summary>Openings outside the ruleset's scope.</summary>
        public int OutsideScope { get; }

        /// <summary>Openings no tested system covers.</summary>
        public int NoTestedSystem { get; }

        /// <summary>Openings whose data was not sufficient to assess.</summary>
        public int InsufficientData { get; }

        /// <summary>The number of openings in the run.</summary>
        public int Total => Assessments.Count;
    }
}
