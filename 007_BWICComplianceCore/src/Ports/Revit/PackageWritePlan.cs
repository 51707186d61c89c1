using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// What writing the mapped packages would do, worked out from the model before anything is
    /// written: the values that would change, and how many openings are left as they are.
    /// </summary>
    public sealed class PackageWritePlan
    {
        /// <param name="parameterName">The parameter the packages go into.</param>
        /// <param name="writes">The values that differ from what the model holds.</param>
        /// <param name="alreadyCurrent">Openings that already hold their mapped package.</param>
        /// <param name="unmapped">Openings read from the model that have no package mapped, which are left alone.</param>
        public PackageWritePlan(string parameterName, IReadOnlyList<PackageWrite> writes, int alreadyCurrent, int unmapped)
        {
            ParameterName = parameterName ?? string.Empty;
            Writes = writes ?? Array.Empty<PackageWrite>();
            AlreadyCurrent = Math.Max(0, alreadyCurrent);
            Unmapped = Math.Max(0, unmapped);
        }

        /// <summary>The parameter the packages go into.</summary>
        public string ParameterName { get; }

        /// <summary>The values to write, one per opening whose package differs.</summary>
        public IReadOnlyList<PackageWrite> Writes { get; }

        /// <summary>Openings that already hold their package, so nothing is written to them.</summary>
        public int AlreadyCurrent { get; }

        /// <summary>Openings with no package mapped, left as they are.</summary>
        public int Unmapped { get; }

        /// <summary>Whether there is anything to write.</summary>
        public bool HasWork => Writes.Count > 0;

        /// <summary>The plan in words, for the confirmation before the write.</summary>
        public string Describe()
        {
            var text = new StringBuilder();
            string parameter = ParameterName.Length == 0 ? "the package parameter" : "'" + ParameterName + "'";

            if (HasWork)
            {
                text.Append(Count(Writes.Count, "opening")).Append(Writes.Count == 1 ? " gets its" : " get their")
                    .Append(" package written into ").Append(parameter).Append('.');
            }
            else
            {
                text.Append("Nothing needs writing: no mapped opening in the model differs from its package.");
            }

            if (AlreadyCurrent > 0)
            {
                text.Append(' ').Append(Count(AlreadyCurrent, "opening"))
                    .Append(AlreadyCurrent == 1 ? " already holds its package" : " already hold their package")
                    .Append(" and " + (AlreadyCurrent == 1 ? "is" : "are") + " left as " + (AlreadyCurrent == 1 ? "it is." : "they are."));
            }

            if (Unmapped > 0)
            {
                text.Append(' ').Append(Count(Unmapped, "opening"))
                    .Append(Unmapped == 1 ? " has" : " have")
                    .Append(" no package mapped, so " + (Unmapped == 1 ? "its" : "their") + " value is not touched.");
            }

            return text.ToString();
        }

        private static string Count(int count, string noun)
        {
            return count.ToString(CultureInfo.InvariantCulture) + " " + noun + (count == 1 ? string.Empty : "s");
        }
    }
}
