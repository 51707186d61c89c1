using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Assessment;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Builds the dashboard from a run's assessed openings. A projection only: it decides nothing
    /// about an opening, it counts and lists what the run concluded.
    /// </summary>
    public static class DashboardBuilder
    {
        /// <summary>
        /// The dashboard over <paramref name="assessed"/>: counters over every opening, and the
        /// openings <paramref name="filter"/> lists.
        /// </summary>
        /// <param name="assessed">The run's openings; null is read as none.</param>
        /// <param name="filter">Which openings to list; null lists all.</param>
        /// <param name="names">Names for library ids; null shows the ids.</param>
        /// <param name="context">What the run was made against; null is read as unknown.</param>
        public static ComplianceDashboard Build(
            IReadOnlyList<AssessedOpening> assessed,
            DashboardFilter filter = null,
            LibraryNames names = null,
            RunContext context = null)
        {
            filter = filter ?? DashboardFilter.None;
            names = names ?? LibraryNames.Empty;
            context = context ?? RunContext.None;

            // Every declared status is present, so a counter with nothing in it reads 0 rather than
            // being missing from the dashboard.
            var counts = new Dictionary<ComplianceStatus, int>();
            foreach (ComplianceStatus status in Enum.GetValues(typeof(ComplianceStatus)))
            {
                counts[status] = 0;
            }

            var listed = new List<AssessedOpening>();
            var levels = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            var manufacturers = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            bool demo = false;
            int total = 0;

            if (assessed != null)
            {
                foreach (AssessedOpening opening in assessed)
                {
                    if (opening == null)
                    {
                        continue;
                    }

                    total++;
                    counts.TryGetValue(opening.Result.Status, out int count);
                    counts[opening.Result.Status] = count + 1;

                    string level = opening.Configuration.Opening.LevelName;
                    if (!string.IsNullOrWhiteSpace(level))
                    {
                        levels.Add(level);
                    }

                    string manufacturer = ManufacturerOf(opening, names);
                    if (manufacturer.Length > 0)
                    {
                        manufacturers.Add(manufacturer);
                    }

                    if (opening.ReportedSystem != null && opening.ReportedSystem.IsDemoData)
                    {
                        demo = true;
                    }

                    if (filter.Matches(opening, names))
                    {
                        listed.Add(opening);
                    }
                }
            }

            return new ComplianceDashboard(
                listed,
                total,
                counts,
                new List<string>(levels),
                new List<string>(manufacturers),
                demo,
                filter,
                names,
                context);
        }

        /// <summary>
        /// The manufacturer of the system an opening is reported against, by name; empty when it is
        /// reported against none.
        /// </summary>
        internal static string ManufacturerOf(AssessedOpening opening, LibraryNames names)
        {
            var system = opening.ReportedSystem;
            if (system == null)
            {
                return string.Empty;
            }

            return (names ?? LibraryNames.Empty).Manufacturer(system.ManufacturerId);
        }
    }
}
