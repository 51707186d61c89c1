using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Assessment;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// The dashboard of one run: the openings its filter lists, and counters over every opening of
    /// the run. Built by <see cref="DashboardBuilder"/> from the run's assessed openings, so the
    /// dashboard, the schedule and the record all count the same openings.
    /// </summary>
    public sealed class ComplianceDashboard
    {
        private readonly IReadOnlyDictionary<ComplianceStatus, int> _counts;

        internal ComplianceDashboard(
            IReadOnlyList<AssessedOpening> openings,
            int total,
            IReadOnlyDictionary<ComplianceStatus, int> counts,
            IReadOnlyList<string> levels,
            IReadOnlyList<string> manufacturers,
            bool containsDemoData,
            DashboardFilter filter,
            LibraryNames names,
            RunContext context)
        {
            Openings = openings;
            Total = total;
            _counts = counts;
            Levels = levels;
            Manufacturers = manufacturers;
            ContainsDemoData = containsDemoData;
            Filter = filter;
            Names = names;
            Context = context;
        }

        /// <summary>The openings the filter lists, in the order the run holds them.</summary>
        public IReadOnlyList<AssessedOpening> Openings { get; }

        /// <summary>Every opening of the run, listed or not.</summary>
        public int Total { get; }

        /// <summary>How many openings the filter hides.</summary>
        public int Hidden => Total - Openings.Count;

        /// <summary>Every status in declared order, with how many of the run's openings reached it.</summary>
        public IReadOnlyDictionary<ComplianceStatus, int> Counts => _counts;

        /// <summary>The levels the run's openings are on, once each, in order; what the level filter offers.</summary>
        public IReadOnlyList<string> Levels { get; }

        /// <summary>
        /// The manufacturers of the systems the run's openings are reported against, once each, in
        /// order; what the manufacturer filter offers.
        /// </summary>
        public IReadOnlyList<string> Manufacturers { get; }

        /// <summary>True when a demo record is what any opening is reported against.</summary>
        public bool ContainsDemoData { get; }

        /// <summary>The filter the openings were listed under.</summary>
        public DashboardFilter Filter { get; }

        /// <summary>The names the dashboard shows for library ids.</summary>
        public LibraryNames Names { get; }

        /// <summary>What the run was made against.</summary>
        public RunContext Context { get; }

        /// <summary>How many of the run's openings reached <paramref name="status"/>, filter or not.</summary>
        public int CountOf(ComplianceStatus status)
        {
            return _counts.TryGetValue(status, out int count) ? count : 0;
        }
    }
}
