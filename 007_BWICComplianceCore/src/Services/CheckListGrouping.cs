using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Assessment;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// The report's check list, organised by what each check means rather than left as one flat run.
    /// Grouping by verdict puts the unresolved work first while still reporting every check in full.
    /// </summary>
    public static class CheckListGrouping
    {
        public static CheckListGroups Group(IReadOnlyList<CheckOutcome> checks)
        {
            var unresolved = new List<CheckOutcome>();
            var indeterminate = new List<CheckOutcome>();
            var passed = new List<CheckOutcome>();
            var notApplicable = new List<CheckOutcome>();
            // Counted as well as grouped so a caption can name how many failures sit below it without the
            // view re-walking a list it has not otherwise looked at.
            int failed = 0;
            // A null list produces empty groups with zero counts rather than throwing.
            foreach (var check in checks ?? Array.Empty<CheckOutcome>())
            {
                // Null entries are dropped, so the grouped total can be lower than the input
                // count.
                if (check == null)
                {
                    continue;
                }
                switch (check.Verdict)
                {
                    case CheckVerdict.Fail:
                        unresolved.Add(check);
                        failed++;
                        break;
                    case CheckVerdict.Indeterminate:
                        indeterminate.Add(check);
                        break;
                    case CheckVerdict.NotApplicable:
                        notApplicable.Add(check);
                        break;
                    // Every verdict not named above, including any added later, is filed as
                    // passed.
                    default:
                        passed.Add(check);
                        break;
                }
            }

            // Failures lead, then results that could not be reached — together they are the unresolved work.
            unresolved.AddRange(indeterminate);
            // Unresolved holds failures followed by indeterminates in their input order.
            // FailedCount and IndeterminateCount split it back apart for the caption.
            return new CheckListGroups(unresolved, passed, notApplicable, failed, indeterminate.Count);
        }
    }
}
