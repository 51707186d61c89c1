using System.Globalization;

namespace BWICCompliance.Export
{
    /// <summary>
    /// How a schedule was cut short: how many openings it reports out of how many were assessed,
    /// and why. Its banner heads the preamble, so a partial file cannot pass for a whole one.
    /// </summary>
    public sealed class ScheduleTruncation
    {
        /// <summary>
        /// Negative counts read as none, and more written than assessed reads as all of them, so
        /// Omitted is never negative. A null cause becomes an empty string.
        /// </summary>
        public ScheduleTruncation(int written, int assessed, string cause)
        {
            Assessed = assessed < 0 ? 0 : assessed;
            Written = written < 0 ? 0 : written > Assessed ? Assessed : written;
            Cause = cause ?? string.Empty;
        }

        /// <summary>The openings the schedule reports.</summary>
        public int Written { get; }

        /// <summary>The openings the run assessed.</summary>
        public int Assessed { get; }

        /// <summary>The assessed openings the schedule leaves out.</summary>
        public int Omitted => Assessed - Written;

        /// <summary>Why the schedule stops where it does, in words.</summary>
        public string Cause { get; }

        /// <summary>The line that heads the schedule, e.g. "PARTIAL SCHEDULE — 25 of 140 openings …".</summary>
        public string Banner()
        {
            var banner = "PARTIAL SCHEDULE — this file reports "
                + Written.ToString(CultureInfo.InvariantCulture) + " of "
                + Assessed.ToString(CultureInfo.InvariantCulture) + " assessed openings; the other "
                + Omitted.ToString(CultureInfo.InvariantCulture) + " are not in it.";

            // The cause follows the figures, so the figures are read first whatever it says.
            return Cause.Trim().Length == 0 ? banner : banner + " " + Cause.Trim();
        }
    }
}
