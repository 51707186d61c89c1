using System;
using System.Collections.Generic;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Data;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Turns the answers given in Map Materials into a file that can be saved, and a saved file back
    /// into answers for the names a model shows.
    /// </summary>
    /// <remarks>
    /// A selection is keyed by side and name alone, compared without regard to case, so it can be
    /// carried to another model that uses the same names.
    /// </remarks>
    public static class MaterialSelection
    {
        /// <summary>
        /// The answered names, each once, in the order given. A name with no answer is left out,
        /// so an empty file means nothing was answered.
        /// </summary>
        public static MaterialSelectionFile Capture(IEnumerable<MaterialAnswer> answers)
        {
            if (answers == null)
            {
                throw new ArgumentNullException(nameof(answers));
            }

            var file = new MaterialSelectionFile();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (MaterialAnswer answer in answers)
            {
                if (answer == null || !answer.IsAnswered || !seen.Add(Key(answer.Side, answer.MaterialName)))
                {
                    continue;
                }

                bool host = answer.Side == MaterialSide.Host;
                // Only what the side can carry is written: a host's construction, a service's
                // material or its ruling out, never both.
                file.Entries.Add(new MaterialSelectionEntry
                {
                    MaterialName = answer.MaterialName,
                    Side = answer.Side,
                    Construction = host ? answer.Construction : HostMaterialFamily.Unknown,
                    Material = host || answer.NotTheServiceMaterial ? ServiceMaterial.Unknown : answer.Material,
                    NotTheServiceMaterial = !host && answer.NotTheServiceMaterial
                });
            }

            return file;
        }

        /// <summary>
        /// The file's answers for the names in <paramref name="shown"/>, and the names it answers that
        /// are not there. A file with no usable entry is refused.
        /// </summary>
        public static MaterialSelectionMatch Match(
            MaterialSelectionFile file,
            IReadOnlyList<(string Name, MaterialSide Side)>? shown)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            if (file.Entries == null || file.Entries.Count == 0)
            {
                return MaterialSelectionMatch.Refused("That file holds no answers, so nothing was changed.");
            }

            var present = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (shown != null)
            {
                foreach ((string name, MaterialSide side) in shown)
                {
                    present.Add(Key(side, name));
                }
            }

            var applies = new List<MaterialAnswer>();
            var missing = new List<string>();
            var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int unusable = 0;

            foreach (MaterialSelectionEntry entry in file.Entries)
            {
                MaterialAnswer? answer = entry == null ? null : ToAnswer(entry);
                if (answer == null || !answer.IsAnswered)
                {
                    unusable++;
                    continue;
                }

                string key = Key(answer.Side, answer.MaterialName);
                // A name answered twice in one file takes its first answer, as Capture would have.
                if (!taken.Add(key))
                {
                    continue;
                }

                if (present.Contains(key))
                {
                    applies.Add(answer);
                }
                else if (!missing.Exists(m => string.Equals(m, answer.MaterialName, StringComparison.OrdinalIgnoreCase)))
                {
                    missing.Add(answer.MaterialName);
                }
            }

            if (applies.Count == 0 && missing.Count == 0)
            {
                return MaterialSelectionMatch.Refused(
                    "None of the " + unusable.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + " entries in that file names a material and an answer for it, so nothing was changed.");
            }

            return new MaterialSelectionMatch(applies, missing, unusable, null);
        }

        /// <summary>
        /// The entry as an answer, or null when it carries a value this version does not know, as a
        /// hand-edited file can.
        /// </summary>
        private static MaterialAnswer? ToAnswer(MaterialSelectionEntry entry)
        {
            if (!Enum.IsDefined(typeof(MaterialSide), entry.Side)
                || !Enum.IsDefined(typeof(HostMaterialFamily), entry.Construction)
                || !Enum.IsDefined(typeof(ServiceMaterial), entry.Material))
            {
                return null;
            }

            return new MaterialAnswer(entry.MaterialName, entry.Side, entry.Construction, entry.Material, entry.NotTheServiceMaterial);
        }

        private static string Key(MaterialSide side, string? name)
        {
            return side.ToString() + "|" + (name ?? string.Empty).Trim();
        }
    }
}
