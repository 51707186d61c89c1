using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Export
{
    /// <summary>
    /// Builds the RESPONSIBILITY attachment.
    ///
    /// It writes one row per (opening, MEP model) pair. The alternative – several
    /// source models named in one cell – reads as if a single source accounted for the
    /// element ids beside it, and a reader of the export could not tell which model
    /// owns which element.
    /// </summary>
    public static class ResponsibilityScheduleBuilder
    {
        /// <summary>The statuses this attachment exists for.</summary>
        public static IReadOnlyList<ComplianceStatus> Reported { get; } = new[]
        {
            ComplianceStatus.NonCompliant,
            ComplianceStatus.ReviewRequired,
            ComplianceStatus.InsufficientData,
        };

        /// <summary>
        /// This is a linear scan, which is cheap because Reported holds three statuses.
        /// </summary>
        public static bool Covers(ComplianceStatus status)
        {
            foreach (var reported in Reported)
                if (reported == status) return true;

            return false;
        }

        public static IReadOnlyList<ResponsibilityRow> Build(
            IReadOnlyList<AssessedOpening> assessed,
            PackageMappingSettings packages = null)
        {
            var rows = new List<ResponsibilityRow>();
            // A null input gives an empty list, never null.
            if (assessed == null) return rows;

            foreach (var opening in assessed)
            {
                // Openings with any other status get no responsibility row.
                if (!Covers(opening.Result.Status)) continue;

                var bwic = opening.Configuration.Opening;
                // With no package mapping, the responsibility cell is empty rather than null.
                var package = packages == null ? string.Empty : packages.PackageFor(bwic.Ref?.UniqueId);

                // How many of this opening's penetrations each (category, model) pair
                // accounts for. A category that spans two models yields two rows, one
                // per model, each carrying only its own element ids.
                var groups = new List<Group>();

                foreach (var penetration in opening.Configuration.OccupyingPenetrations)
                {
                    var service = penetration.Service;
                    // An empty category name falls back to the service type in words, so the
                    // category cell is filled whenever the type yields words.
                    var category = service.CategoryName.Length > 0
                        ? service.CategoryName
                        : LibraryRowProjector.Words(service.Type);
                    var source = service.Ref.Source.DisplayName;

                    // Category matches ignoring case but source matches exactly. "Pipes" and
                    // "pipes" in one model merge, and the first spelling seen is kept.
                    var group = Find(groups, category, source);
                    if (group == null)
                    {
                        group = new Group(category, source);
                        groups.Add(group);
                    }

                    // A repeated element id in the same group is dropped.
                    group.Add(service.Ref.Id);
                }

                // An opening with no penetrations still gets a row – the status and the
                // responsibility itself are the answer, and an empty element column
                // states that rather than omitting the opening.
                if (groups.Count == 0)
                {
                    rows.Add(new ResponsibilityRow(
                        bwic.OpeningMark,
                        opening.Result.StatusText,
                        opening.Result.Reason,
                        opening.Result.ReasonCode,
                        mepCategory: string.Empty,
                        elementIds: string.Empty,
                        sourceModel: string.Empty,
                        responsibility: package));
                    continue;
                }

                // Sorting by category, then model, makes the row order stable from run to run
                // whatever order the penetrations arrived in.
                groups.Sort((left, right) =>
                {
                    var byCategory = string.Compare(left.Category, right.Category, StringComparison.OrdinalIgnoreCase);
                    return byCategory != 0
                        ? byCategory
                        : string.Compare(left.Source, right.Source, StringComparison.OrdinalIgnoreCase);
                });

                foreach (var group in groups)
                {
                    rows.Add(new ResponsibilityRow(
                        bwic.OpeningMark,
                        opening.Result.StatusText,
                        opening.Result.Reason,
                        opening.Result.ReasonCode,
                        group.Category,
                        group.Ids(),
                        group.Source,
                        package));
                }
            }

            return rows;
        }

        /// <summary>
        /// Returns null when no group has this category and source, and the caller then creates
        /// one.
        /// </summary>
        private static Group Find(List<Group> groups, string category, string source)
        {
            foreach (var group in groups)
                if (string.Equals(group.Category, category, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(group.Source, source, StringComparison.Ordinal))
                    return group;

            return null;
        }

        private sealed class Group
        {
            private readonly List<long> _ids = new List<long>();

            public Group(string category, string source)
            {
                Category = category;
                Source = source;
            }

            public string Category { get; }

            public string Source { get; }

            public void Add(long id)
            {
                if (!_ids.Contains(id)) _ids.Add(id);
            }

            /// <summary>
            /// This sorts the ids in place, then joins them with commas and no spaces in invariant
            /// digits. Adding 42, 7, 42 gives "7,42".
            /// </summary>
            public string Ids()
            {
                _ids.Sort();

                var text = new StringBuilder();
                foreach (var id in _ids)
                {
                    if (text.Length > 0) text.Append(',');
                    text.Append(id.ToString(CultureInfo.InvariantCulture));
                }

                return text.ToString();
            }
        }
    }
}
