using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BWICCompliance.Core.Ports.Revit;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// What writing the results into the model would do, worked out before anything is written: the
    /// values for each opening that can be written, the parameters they go into, and the openings
    /// left as they are and why.
    /// </summary>
    public sealed class ParameterWritePlan
    {
        /// <param name="writes">The values to write, one entry per opening.</param>
        /// <param name="parameters">The parameters each opening is written into, in order.</param>
        /// <param name="linked">Assessed openings in linked models, which cannot be written from here.</param>
        /// <param name="unidentified">Assessed openings with no unique id to find them by.</param>
        public ParameterWritePlan(
            IReadOnlyList<OpeningParameterWrites> writes,
            IReadOnlyList<string> parameters,
            int linked,
            int unidentified)
        {
            Writes = writes ?? Array.Empty<OpeningParameterWrites>();
            Parameters = parameters ?? Array.Empty<string>();
            Linked = Math.Max(0, linked);
            Unidentified = Math.Max(0, unidentified);
        }

        /// <summary>The values to write, one entry per opening.</summary>
        public IReadOnlyList<OpeningParameterWrites> Writes { get; }

        /// <summary>The parameters each opening is written into.</summary>
        public IReadOnlyList<string> Parameters { get; }

        /// <summary>Assessed openings in linked models, left as they are.</summary>
        public int Linked { get; }

        /// <summary>Assessed openings with no unique id, left as they are.</summary>
        public int Unidentified { get; }

        /// <summary>True when there is at least one opening and one parameter to write.</summary>
        public bool CanRun => Writes.Count > 0 && Parameters.Count > 0;

        /// <summary>The plan in words: what would be written, or why nothing can be.</summary>
        public string Describe()
        {
            var text = new StringBuilder();
            if (Parameters.Count == 0)
            {
                text.Append("No compliance parameter is switched on in this project's write-back settings, so there is nothing to write.");
                return text.ToString();
            }

            if (Writes.Count == 0)
            {
                text.Append("None of the assessed openings can be written to.");
            }
            else
            {
                text.Append(Count(Writes.Count, "opening")).Append(Writes.Count == 1 ? " gets " : " get ")
                    .Append(Count(Parameters.Count, "parameter")).Append(Writes.Count == 1 ? ": " : " each: ")
                    .Append(string.Join(", ", Parameters)).Append('.');
            }

            if (Linked > 0)
            {
                text.Append(' ').Append(Count(Linked, "opening")).Append(Linked == 1 ? " is" : " are")
                    .Append(" in a linked model, which cannot be changed from this one, and ")
                    .Append(Linked == 1 ? "is" : "are").Append(" left as ").Append(Linked == 1 ? "it is." : "they are.");
            }

            if (Unidentified > 0)
            {
                text.Append(' ').Append(Count(Unidentified, "opening")).Append(Unidentified == 1 ? " carries" : " carry")
                    .Append(" no unique id to find ").Append(Unidentified == 1 ? "it" : "them").Append(" by, and ")
                    .Append(Unidentified == 1 ? "is" : "are").Append(" left as ").Append(Unidentified == 1 ? "it is." : "they are.");
            }

            return text.ToString();
        }

        private static string Count(int count, string noun)
        {
            return count.ToString(CultureInfo.InvariantCulture) + " " + noun + (count == 1 ? string.Empty : "s");
        }
    }
}
