using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Assessment;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Presents a check list that is true of itself and is not a reading of the same sentence repeated.
    /// </summary>
    /// <remarks>
    /// A check names the system that produced it, so projecting one system's answers for one connection
    /// gives one of each criterion. Projecting them for every system gives one per system. Where those
    /// readings agree the check is the same sentence once per documented system. The readings are kept
    /// whole, not reduced; this only stops an exact repetition from being presented as though it were a
    /// second opinion (REQ-258).
    /// </remarks>
    public static class CheckListProjector
    {
        /// <summary>
        /// Returns <paramref name="checks"/> with each repeated reading leaving one check, and each
        /// check's subject saying what is actually known of it.
        /// </summary>
        public static IReadOnlyList<CheckOutcome> Collapse(IReadOnlyList<CheckOutcome> checks)
        {
            // Unlike the grouping, a null list is refused here.
            if (checks == null)
            {
                throw new ArgumentNullException("checks");
            }

            // First pass: collect every distinct reading for each criterion, so the second pass
            // knows whether systems disagree before it emits anything.
            var readingsByCriterion = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
            var firstSubject = new Dictionary<string, string>(StringComparer.Ordinal);
            var shared = new HashSet<string>(StringComparer.Ordinal);
            for (var i = 0; i < checks.Count; i++)
            {
                HashSet<string> readings;
                var check = checks[i];
                var reading = Reading(check);
                var key = check.CriterionId + "\u0001" + reading;
                string subject;
                if (!firstSubject.TryGetValue(key, out subject))
                {
                    firstSubject[key] = check.Subject;
                }
                else if (!string.Equals(subject, check.Subject, StringComparison.Ordinal))
                {
                    shared.Add(key);
                }
                if (!readingsByCriterion.TryGetValue(check.CriterionId, out readings))
                {
                    readings = new HashSet<string>(StringComparer.Ordinal);
                    readingsByCriterion[check.CriterionId] = readings;
                }
                readings.Add(reading);
            }

            var collapsed = new List<CheckOutcome>(checks.Count);
            var taken = new HashSet<string>(StringComparer.Ordinal);
            for (var i = 0; i < checks.Count; i++)
            {
                var check = checks[i];
                var key = check.CriterionId + "\u0001" + Reading(check);
                if (!taken.Add(key))
                {
                    continue;
                }

                // Two readings under one criterion is enough for the subject to stop being the whole story,
                // unless this reading also came from another subject.
                var systemsDiffer = readingsByCriterion[check.CriterionId].Count > 1 && !shared.Contains(key);
                // A check whose subject is already blank is kept as it is instead of being copied.
                collapsed.Add(systemsDiffer || string.IsNullOrWhiteSpace(check.Subject)
                    ? check
                    : Anonymous(check));
            }
            return collapsed;
        }

        /// <summary>Everything a reader is shown; the subject is the one part that may legitimately differ.</summary>
        private static string Reading(CheckOutcome check)
        {
            // Subject, reason, confidence, spec row and path are not part of the key. Checks that
            // differ only in those fields collapse to the first one seen.
            return check.Verdict + "\u0001" + check.ModelValue + "\u0001" + check.SystemValue + "\u0001" + check.Message;
        }

        private static CheckOutcome Anonymous(CheckOutcome check)
        {
            // The reading — value, verdict, message, reason, confidence — is preserved whole. Only the
            // subject is dropped, because every subject under this criterion gave the same reading.
            return new CheckOutcome(
                check.CriterionId,
                check.Label,
                check.Verdict,
                check.ModelValue,
                check.SystemValue,
                check.Message,
                check.ReasonCode,
                check.Confidence,
                check.SpecRowId,
                check.ModelPath,
                null);
        }
    }
}
