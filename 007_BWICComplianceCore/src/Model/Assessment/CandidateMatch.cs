using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Library;

namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// One tested system held up against one opening: every check it was put through and how close
    /// it came. Kept for every candidate, not only the winner, so an outcome can show why the others
    /// lost.
    /// </summary>
    public sealed class CandidateMatch {
        /// <param name="system">The tested system that was evaluated.</param>
        /// <param name="checks">Every check made against it.</param>
        /// <param name="proximity">How close it came, from 0 to 1; higher is closer.</param>
        public CandidateMatch(TestedSystem system, IReadOnlyList<CheckOutcome> checks, double proximity) {
            System = system ?? throw new ArgumentNullException(nameof(system));
            Checks = checks ?? throw new ArgumentNullException(nameof(checks));
            Proximity = proximity;
            Tally = new CheckTally(checks);
        }

        /// <summary>The tested system that was evaluated.</summary>
        public TestedSystem System { get; }

        /// <summary>Every check made against the system, in the order they were made.</summary>
        public IReadOnlyList<CheckOutcome> Checks { get; }

        /// <summary>How close the system came, from 0 to 1; higher is closer.</summary>
        public double Proximity { get; }

        /// <summary>The checks counted by verdict.</summary>
        public CheckTally Tally { get; }

        /// <summary>
        /// Whether the system covers the opening: nothing failed, nothing was left unanswered, and at
        /// least one check passed. A candidate whose checks all did not apply has no positive finding
        /// and is not clear.
        /// </summary>
        public bool IsClear => Tally.Failed == 0 && Tally.Indeterminate == 0 && Tally.Passed > 0;
    }
}
