using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Assessment;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Which assessed openings the dashboard lists. Every part is optional: an empty part lets
    /// every opening through, and the parts given must all be met. The counters are never filtered,
    /// so the totals always describe the whole run.
    /// </summary>
    public sealed class DashboardFilter
    {
        /// <summary>No filter: every opening is listed.</summary>
        public static DashboardFilter None { get; } = new DashboardFilter(null, null, null, null);

        /// <summary>Creates a filter.</summary>
        /// <param name="statuses">The statuses to list; null or empty lists every status.</param>
        /// <param name="level">The level to list, matched exactly; null or blank lists every level.</param>
        /// <param name="manufacturer">
        /// The manufacturer of the covering or nearest system, matched by name ignoring case; null or
        /// blank lists every opening.
        /// </param>
        /// <param name="search">
        /// Text found, ignoring case, in the opening's mark, family, type, level, status, reason,
        /// reason code or system; null or blank lists every opening.
        /// </param>
        public DashboardFilter(
            IEnumerable<ComplianceStatus> statuses,
            string level,
            string manufacturer,
            string search)
        {
            var chosen = new List<ComplianceStatus>();
            if (statuses != null)
            {
                foreach (ComplianceStatus status in statuses)
                {
                    if (!chosen.Contains(status))
                    {
                        chosen.Add(status);
                    }
                }
            }

            Statuses = chosen;
            Level = Blank(level);
            Manufacturer = Blank(manufacturer);
            Search = Blank(search);
        }

        /// <summary>The statuses listed; empty when every status is.</summary>
        public IReadOnlyList<ComplianceStatus> Statuses { get; }

        /// <summary>The level listed, or null for every level.</summary>
        public string Level { get; }

        /// <summary>The manufacturer listed, or null for every manufacturer.</summary>
        public string Manufacturer { get; }

        /// <summary>The search text, or null for none.</summary>
        public string Search { get; }

        /// <summary>True when the filter lets every opening through.</summary>
        public bool IsEmpty => Statuses.Count == 0 && Level == null && Manufacturer == null && Search == null;

        /// <summary>Whether <paramref name="opening"/> is listed under this filter.</summary>
        /// <param name="opening">The opening.</param>
        /// <param name="names">Turns manufacturer ids into the names the filter compares; null uses the ids.</param>
        public bool Matches(AssessedOpening opening, LibraryNames names)
        {
            if (opening == null)
            {
                return false;
            }

            if (Statuses.Count > 0 && !Contains(Statuses, opening.Result.Status))
            {
                return false;
            }

            var bwic = opening.Configuration.Opening;
            if (Level != null && !string.Equals(Level, bwic.LevelName ?? string.Empty, StringComparison.Ordinal))
            {
                return false;
            }

            string manufacturer = DashboardBuilder.ManufacturerOf(opening, names);
            if (Manufacturer != null && !string.Equals(Manufacturer, manufacturer, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (Search == null)
            {
                return true;
            }

            var system = opening.ReportedSystem;
            return Found(bwic.OpeningMark)
                || Found(bwic.FamilyName)
                || Found(bwic.TypeName)
                || Found(bwic.LevelName)
                || Found(opening.Result.StatusText)
                || Found(opening.Result.Reason)
                || Found(opening.Result.ReasonCode)
                || Found(manufacturer)
                || (system != null && (Found(system.SystemReference) || Found(system.Title) || Found(system.Id)));
        }

        private bool Found(string text)
        {
            return !string.IsNullOrEmpty(text) && text.IndexOf(Search, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool Contains(IReadOnlyList<ComplianceStatus> statuses, ComplianceStatus status)
        {
            foreach (ComplianceStatus listed in statuses)
            {
                if (listed == status)
                {
                    return true;
                }
            }

            return false;
        }

        private static string Blank(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        }
    }
}
