using System;
using System.Collections.Generic;
using BWICCompliance.Core.Configuration;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// The package register: each opening the last scan found, with the package the project's
    /// mappings give it. Read from what the scan captured, so building it never reads the model.
    /// </summary>
    public static class PackageSurvey
    {
        /// <summary>
        /// One row per opening, in the order the scan handed them over. An opening handed over
        /// twice is listed once.
        /// </summary>
        public static IReadOnlyList<PackageOpeningRow> Summarise(IReadOnlyList<ScannedOpening> scanned, PackageMappingSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            var rows = new List<PackageOpeningRow>(scanned == null ? 0 : scanned.Count);
            if (scanned == null)
            {
                return rows;
            }

            // Unique ids are exact, so duplicates are found ordinally, as the mappings find them.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (ScannedOpening opening in scanned)
            {
                if (opening == null || !seen.Add(opening.UniqueId))
                {
                    continue;
                }

                rows.Add(new PackageOpeningRow(opening, settings.PackageFor(opening.UniqueId)));
            }

            return rows;
        }
    }
}
