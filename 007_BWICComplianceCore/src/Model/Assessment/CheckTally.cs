using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// How many of a candidate's checks reached each verdict: what candidates are ranked by and
    /// what decides whether one is clear. Only a pass is a positive finding; a check that did not
    /// apply is counted as nothing.
    /// </summary>
    public sealed class CheckTally {
        /// <param name="checks">The checks to count; null entries are left out.</param>
        public CheckTally(IReadOnlyList<CheckOutcome> checks) {
            if (checks == null) throw new ArgumentNullException(nameof(checks));

            foreach (var check in checks) {
                if (check == null) continue;
                switch (check.Verdict) {
                    case CheckVerdict.Pass: Passed++; break;
                    case CheckVerdict.Fail: Failed++; break;
                    case CheckVerdict.Indeterminate: Indeterminate++; break;
                    // NotApplicable, and any verdict added later, counts towards nothing.
                }
            }
        }

        /// <summary>Checks that passed.</summary>
        public int Passed { get; }

        /// <summary>Checks that failed.</summary>
        public int Failed { get; }

        /// <summary>Checks that could not be answered.</summary>
        public int Indeterminate { get; }
    }
}
