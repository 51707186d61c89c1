using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BWICCompliance.Core.Model.Assessment;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// A check list split by what each check means, with a caption worth reading for each part.
    /// </summary>
    /// <remarks>
    /// Every outcome is carried in exactly one part, so grouping loses nothing — the report still carries
    /// all of them. The captions say why a group is where it is, and never that a group is empty when
    /// it is not.
    /// </remarks>
    public sealed class CheckListGroups
    {
        /// <summary>Checks a caption names before leaving the rest for the expanded list beneath it.</summary>
        private const int NamesInACaption = 6;

        public CheckListGroups(
            IReadOnlyList<CheckOutcome> unresolved,
            IReadOnlyList<CheckOutcome> passed,
            IReadOnlyList<CheckOutcome> notApplicable,
            int failedCount,
            int indeterminateCount)
        {
            // Null groups become empty arrays, so the Has properties and captions never
            // dereference null.
            Unresolved = unresolved ?? Array.Empty<CheckOutcome>();
            Passed = passed ?? Array.Empty<CheckOutcome>();
            NotApplicable = notApplicable ?? Array.Empty<CheckOutcome>();
            // The counts are taken as given and not checked against Unresolved, so the caption can
            // only be as accurate as the caller's counts.
            FailedCount = failedCount;
            IndeterminateCount = indeterminateCount;
        }

        /// <summary>
        /// The checks that failed and the ones that could not be resolved, with the failures first.
        /// </summary>
        public IReadOnlyList<CheckOutcome> Unresolved { get; }

        /// <summary>Checks that held. Expected to be most of them, and least interesting for it.</summary>
        public IReadOnlyList<CheckOutcome> Passed { get; }

        /// <summary>Checks that did not apply to this connection.</summary>
        public IReadOnlyList<CheckOutcome> NotApplicable { get; }

        public int FailedCount { get; }

        public int IndeterminateCount { get; }

        /// <summary>Whether anything needs resolving before this connection can be reported on.</summary>
        public bool HasUnresolved
        {
            get { return Unresolved.Count > 0; }
        }

        public bool HasPassed
        {
            get { return Passed.Count > 0; }
        }

        public bool HasNotApplicable
        {
            get { return NotApplicable.Count > 0; }
        }

        /// <summary>
        /// How many checks failed and how many could not be answered; when nothing is unresolved, a
        /// statement that every check passed or did not apply (REQ-39, REQ-275).
        /// </summary>
        public string UnresolvedCaption
        {
            get
            {
                // This sentence is chosen from the list being empty, not from the counts.
                if (!HasUnresolved)
                {
                    return "Every check passed or did not apply.";
                }

                var text = new StringBuilder(64);
                if (FailedCount > 0)
                {
                    text.Append(Number(FailedCount)).Append(" failed");
                }

                if (IndeterminateCount > 0)
                {
                    if (text.Length > 0)
                    {
                        // The separator is added only when a failure count precedes it. For
                        // example, 2 failed and 1 unanswered gives "2 failed · 1 could not be
                        // answered".
                        text.Append(" · ");
                    }
                    text.Append(Number(IndeterminateCount)).Append(" could not be answered");
                }

                return text.ToString();
            }
        }

        /// <summary>The shortest statement that is still true of the group it heads.</summary>
        public string PassedCaption
        {
            get { return Caption(Passed, "passed"); }
        }

        /// <summary>The shortest statement that is still true of the group it heads.</summary>
        public string NotApplicableCaption
        {
            get { return Caption(NotApplicable, "did not apply"); }
        }

        private static string Caption(IReadOnlyList<CheckOutcome> checks, string verb)
        {
            // An empty group yields no caption at all, so a header never claims "0 checks passed".
            if (checks.Count == 0)
            {
                return string.Empty;
            }

            var text = new StringBuilder(96);
            // The count covers every check, including duplicate or blank labels that are not
            // named.
            text.Append(Number(checks.Count))
                .Append(checks.Count == 1 ? " check " : " checks ")
                .Append(verb);

            var names = new List<string>(NamesInACaption);
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var more = false;
            foreach (var check in checks)
            {
                var label = check.Label ?? string.Empty;
                // Blank labels are skipped, and labels are de-duplicated regardless of case, so
                // the names listed can be fewer than the count.
                if (label.Length == 0 || !seen.Add(label))
                {
                    continue;
                }
                // The loop stops on the seventh distinct label, which only sets the ellipsis flag.
                // For example, seven distinct labels give six names followed by "…".
                if (names.Count == NamesInACaption)
                {
                    more = true;
                    break;
                }
                names.Add(label);
            }

            if (names.Count > 0)
            {
                text.Append(" — ").Append(string.Join(", ", names.ToArray()));
                if (more)
                {
                    text.Append('…');
                }
            }

            return text.ToString();
        }

        private static string Number(int value)
        {
            // Counts use the current culture, while ClearanceCalculator formats its millimetres
            // invariantly.
            return value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>The grouping a view shows before it has asked anything.</summary>
        public static CheckListGroups Empty { get; }
            = new CheckListGroups(
                Array.Empty<CheckOutcome>(),
                Array.Empty<CheckOutcome>(),
                Array.Empty<CheckOutcome>(),
                0,
                0);
    }
}
