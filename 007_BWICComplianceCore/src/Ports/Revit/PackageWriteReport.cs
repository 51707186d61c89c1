using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// What writing the packages did: how many values were written, how many already read as asked,
    /// and each one that could not be written. A write that was not committed changed nothing.
    /// </summary>
    public sealed class PackageWriteReport
    {
        /// <summary>How many failures are named one by one before the rest are counted.</summary>
        private const int FailuresNamed = 10;

        /// <param name="written">Values written.</param>
        /// <param name="skipped">Values that already read exactly as asked, so were left alone.</param>
        /// <param name="failures">Values that could not be written.</param>
        /// <param name="WasCommitted">Whether the transaction was committed; false means nothing was kept.</param>
        /// <param name="RefusalReason">Why nothing was written, or null when the write went ahead.</param>
        /// <param name="ParameterWasNotFound">True when the parameter was on none of the openings.</param>
        public PackageWriteReport(
            int written,
            int skipped,
            IReadOnlyList<PackageWriteFailure> failures,
            bool WasCommitted,
            string? RefusalReason,
            bool ParameterWasNotFound = false)
        {
            Written = Math.Max(0, written);
            Skipped = Math.Max(0, skipped);
            Failures = failures ?? Array.Empty<PackageWriteFailure>();
            this.WasCommitted = WasCommitted;
            this.RefusalReason = string.IsNullOrWhiteSpace(RefusalReason) ? null : RefusalReason;
            this.ParameterWasNotFound = ParameterWasNotFound;
        }

        /// <summary>A plan with nothing in it: no transaction was opened.</summary>
        public static PackageWriteReport NothingToDo { get; } =
            new PackageWriteReport(0, 0, Array.Empty<PackageWriteFailure>(), WasCommitted: false, RefusalReason: null);

        /// <summary>Values written.</summary>
        public int Written { get; }

        /// <summary>Values that already read as asked.</summary>
        public int Skipped { get; }

        /// <summary>Values that could not be written, each with its reason.</summary>
        public IReadOnlyList<PackageWriteFailure> Failures { get; }

        /// <summary>Whether the write was committed.</summary>
        public bool WasCommitted { get; }

        /// <summary>Why nothing was written, or null.</summary>
        public string? RefusalReason { get; }

        /// <summary>Whether the parameter was on none of the openings.</summary>
        public bool ParameterWasNotFound { get; }

        /// <summary>The outcome in one line.</summary>
        public string Headline
        {
            get
            {
                if (RefusalReason != null)
                {
                    return "Nothing was written.";
                }
                if (!WasCommitted)
                {
                    return "There was nothing to write.";
                }
                if (ParameterWasNotFound)
                {
                    return "The package parameter is not on these openings.";
                }
                if (Failures.Count > 0)
                {
                    return "Wrote " + Count(Written, "package") + "; " + Failures.Count.ToString(CultureInfo.InvariantCulture)
                        + " could not be written.";
                }

                return Written == 0
                    ? "Every opening already held its package."
                    : "Wrote " + Count(Written, "package") + ".";
            }
        }

        /// <summary>The outcome in full: the counts, and each value that could not be written.</summary>
        public string Describe()
        {
            if (RefusalReason != null)
            {
                return RefusalReason;
            }
            if (!WasCommitted)
            {
                return "No opening needed its package written, so the model was not changed.";
            }

            var text = new StringBuilder();
            text.Append(Count(Written, "package")).Append(" written, ")
                .Append(Skipped.ToString(CultureInfo.InvariantCulture)).Append(" already as mapped, ")
                .Append(Failures.Count.ToString(CultureInfo.InvariantCulture)).Append(" could not be written.");

            if (ParameterWasNotFound)
            {
                text.AppendLine().AppendLine()
                    .Append("The package parameter is on none of these openings. Bind it to their categories, then write again.");
            }
            else if (Failures.Count > 0)
            {
                text.AppendLine();
                for (int i = 0; i < Failures.Count && i < FailuresNamed; i++)
                {
                    PackageWriteFailure failure = Failures[i];
                    text.AppendLine()
                        .Append("  ").Append(failure.FamilyName.Length == 0 ? "Opening" : failure.FamilyName)
                        .Append(" (").Append(failure.Ref.Id).Append("): ").Append(failure.Message);
                }
                if (Failures.Count > FailuresNamed)
                {
                    text.AppendLine().Append("  and ")
                        .Append((Failures.Count - FailuresNamed).ToString(CultureInfo.InvariantCulture)).Append(" more.");
                }
            }

            if (Written > 0)
            {
                text.AppendLine().AppendLine().Append("The write is one undo step.");
            }

            return text.ToString();
        }

        private static string Count(int count, string noun)
        {
            return count.ToString(CultureInfo.InvariantCulture) + " " + noun + (count == 1 ? string.Empty : "s");
        }
    }
}
