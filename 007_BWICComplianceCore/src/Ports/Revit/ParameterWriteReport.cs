using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BWICCompliance.Core.Model.Assessment;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// What writing the results did, counted and named: values written, values already right,
    /// values that could not be written and why, and the parameters no opening has at all. A write
    /// that was not committed changed nothing.
    /// </summary>
    public sealed class ParameterWriteReport
    {
        /// <summary>How many failures are named one by one before the rest are counted.</summary>
        private const int FailuresNamed = 10;

        /// <param name="outcomes">One outcome per opening written.</param>
        /// <param name="missingParameters">Parameters found on no opening at all, each named once.</param>
        /// <param name="committed">Whether the transaction was committed; false means nothing was kept.</param>
        /// <param name="refusalReason">Why nothing was written, or null when the write went ahead.</param>
        public ParameterWriteReport(
            IReadOnlyList<OpeningWriteOutcome> outcomes,
            IReadOnlyList<string> missingParameters,
            bool committed,
            string? refusalReason = null)
        {
            Outcomes = outcomes ?? Array.Empty<OpeningWriteOutcome>();
            MissingParameters = missingParameters ?? Array.Empty<string>();
            Committed = committed;
            RefusalReason = string.IsNullOrWhiteSpace(refusalReason) ? null : refusalReason;

            foreach (OpeningWriteOutcome outcome in Outcomes)
            {
                ValuesWritten += outcome.Written;
                ValuesSkipped += outcome.Skipped;
                ValuesFailed += outcome.Failures.Count;
                // An opening counts as written when at least one of its values was set.
                if (outcome.Written > 0)
                {
                    OpeningsWritten++;
                }
            }
        }

        /// <summary>An empty batch: no transaction was opened.</summary>
        public static ParameterWriteReport NothingToDo { get; } =
            new ParameterWriteReport(Array.Empty<OpeningWriteOutcome>(), Array.Empty<string>(), committed: false);

        /// <summary>One outcome per opening written.</summary>
        public IReadOnlyList<OpeningWriteOutcome> Outcomes { get; }

        /// <summary>Parameters that are on none of the openings, sorted; the shared parameter file supplies them.</summary>
        public IReadOnlyList<string> MissingParameters { get; }

        /// <summary>Whether the write was committed.</summary>
        public bool Committed { get; }

        /// <summary>Why nothing was written, or null.</summary>
        public string? RefusalReason { get; }

        /// <summary>Openings that had at least one value set.</summary>
        public int OpeningsWritten { get; }

        /// <summary>Values set.</summary>
        public int ValuesWritten { get; }

        /// <summary>Values that already read exactly as asked, so were left alone.</summary>
        public int ValuesSkipped { get; }

        /// <summary>Values that could not be set.</summary>
        public int ValuesFailed { get; }

        /// <summary>The outcome in one line.</summary>
        public string Headline
        {
            get
            {
                if (!Committed)
                {
                    return RefusalReason != null ? "Nothing was written." : "There was nothing to write.";
                }
                if (ValuesFailed == 0)
                {
                    return ValuesWritten == 0
                        ? "Every value was already up to date."
                        : "Wrote " + Count(ValuesWritten, "value") + " to " + Count(OpeningsWritten, "opening") + ".";
                }

                return ValuesWritten == 0
                    ? "Nothing was written: " + Count(ValuesFailed, "value") + " could not be written."
                    : "Wrote " + Count(ValuesWritten, "value") + " to " + Count(OpeningsWritten, "opening") + "; "
                        + ValuesFailed.ToString(CultureInfo.InvariantCulture) + " could not be written.";
            }
        }

        /// <summary>The outcome in full: the counts, the missing parameters, and each other value that failed.</summary>
        public string Describe()
        {
            if (!Committed)
            {
                return RefusalReason != null
                    ? RefusalReason + " Nothing in the model was changed."
                    : "There were no values to write, so the model was not changed.";
            }

            var text = new StringBuilder();
            text.Append(Count(ValuesWritten, "value")).Append(" written to ").Append(Count(OpeningsWritten, "opening"))
                .Append(", ").Append(ValuesSkipped.ToString(CultureInfo.InvariantCulture)).Append(" already correct, ")
                .Append(ValuesFailed.ToString(CultureInfo.InvariantCulture)).Append(" could not be written.");

            if (MissingParameters.Count > 0)
            {
                text.AppendLine().AppendLine()
                    .Append(MissingParameters.Count == 1 ? "This parameter is" : "These parameters are")
                    .Append(" on none of the openings, so nothing was written into ")
                    .Append(MissingParameters.Count == 1 ? "it: " : "them: ")
                    .Append(string.Join(", ", MissingParameters))
                    .Append(". Load them from the shared parameter file (Manage > Shared Parameters), then write again.");
            }

            // A parameter missing everywhere is named once above, not once per opening here.
            var missing = new HashSet<string>(MissingParameters, StringComparer.OrdinalIgnoreCase);
            var lines = new List<string>();
            int others = 0;
            foreach (OpeningWriteOutcome outcome in Outcomes)
            {
                foreach (ParameterWriteFailure failure in outcome.Failures)
                {
                    if (missing.Contains(failure.ParameterName))
                    {
                        continue;
                    }

                    others++;
                    if (lines.Count < FailuresNamed)
                    {
                        string mark = outcome.OpeningMark.Length == 0 ? "Opening " + outcome.Ref.Id : outcome.OpeningMark;
                        lines.Add("  " + mark + ": " + failure.ParameterName + " - " + Reason(failure));
                    }
                }
            }

            if (lines.Count > 0)
            {
                text.AppendLine().AppendLine().Append("Not written:");
                foreach (string line in lines)
                {
                    text.AppendLine().Append(line);
                }
                if (others > lines.Count)
                {
                    text.AppendLine().Append("  and ")
                        .Append((others - lines.Count).ToString(CultureInfo.InvariantCulture)).Append(" more.");
                }
            }

            return text.ToString();
        }

        /// <summary>What the writer said, or else what the kind of problem means.</summary>
        private static string Reason(ParameterWriteFailure failure)
        {
            if (failure.Detail != null)
            {
                return failure.Detail;
            }

            switch (failure.Problem)
            {
                case ParameterWriteProblem.NotPresent:
                    return "the parameter is not on this opening.";
                case ParameterWriteProblem.ReadOnly:
                    return "the parameter is read-only on this family.";
                case ParameterWriteProblem.WrongStorageType:
                    return "the parameter does not hold text.";
                case ParameterWriteProblem.LinkedModel:
                    return "the opening is in a linked model, which cannot be edited from here.";
                case ParameterWriteProblem.ElementMissing:
                    return "the opening is no longer in the model.";
                case ParameterWriteProblem.Rejected:
                    return "Revit refused the value.";
                default:
                    return "Revit did not take the value.";
            }
        }

        private static string Count(int count, string noun)
        {
            return count.ToString(CultureInfo.InvariantCulture) + " " + noun + (count == 1 ? string.Empty : "s");
        }
    }
}
