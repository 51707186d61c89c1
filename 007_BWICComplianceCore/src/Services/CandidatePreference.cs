using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Library;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// The order in which recommendable candidates are offered: the most authoritative first, then by
    /// breadth within each rank, then the latest edition of a document.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The authority order is categorical: a system's evidence basis decides before anything else
    /// (REQ-111; <see cref="EvidenceBasis"/>). Nothing here lets breadth outweigh that: among systems of one
    /// rank it decides, and only among systems of one rank.
    /// </para>
    /// <para>
    /// A claimed rating is a floor a test demonstrated, not a figure to one-up, so it takes no part in
    /// the order.
    /// </para>
    /// </remarks>
    public static class CandidatePreference
    {
        /// <summary>
        /// Width, in millimetres, at which a claim stops discriminating. Eleven dimensions of it are far
        /// more than the widest opening or service anyone records, so any cap above that is reachable and
        /// the caps below it remain ordered among themselves.
        /// </summary>
        private const double Unstated = 10000.0;

        /// <summary>
        /// Orders one system against another.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The evidence basis decides first. Then the system with the smaller <see cref="Breadth"/>
        /// comes first. A tie groups systems by reference and manufacturer, puts the later revision of
        /// one document first, and falls back to the ordinal order of the ids.
        /// A null system comes after any other.
        /// </para>
        /// </remarks>
        public static int Compare(TestedSystem first, TestedSystem second)
        {
            // The same instance, or two nulls, compares equal before any null test runs, so two
            // nulls never reach the branches below.
            if (ReferenceEquals(first, second))
            {
                return 0;
            }

            // Nulls sort last, so a list sorted with this comparer keeps its real candidates at
            // the front.
            if (first == null)
            {
                return 1;
            }

            if (second == null)
            {
                return -1;
            }

            // The evidence basis is compared by its enum value: a lower value comes first, and
            // breadth and revision are never consulted across two bases.
            if (first.EvidenceBasis != second.EvidenceBasis)
            {
                return first.EvidenceBasis.CompareTo(second.EvidenceBasis);
            }

            // Breadth separates systems that share a basis.
            var breadth = Breadth(first).CompareTo(Breadth(second));
            if (breadth != 0)
            {
                // The result is reduced to -1 or 1 so callers see the same contract as the other
                // branches, whatever CompareTo returned.
                return breadth < 0 ? -1 : 1;
            }

            // Equal-breadth systems are grouped by reference and manufacturer, so editions of one
            // document sit together.
            var reference = string.Compare(first.SystemReference, second.SystemReference, StringComparison.OrdinalIgnoreCase);
            if (reference != 0)
            {
                return reference < 0 ? -1 : 1;
            }

            var manufacturer = string.Compare(first.ManufacturerId, second.ManufacturerId, StringComparison.OrdinalIgnoreCase);
            if (manufacturer != 0)
            {
                return manufacturer < 0 ? -1 : 1;
            }

            // Only the revision of one document is ordered here.
            if (SameDocument(first, second) && first.Revision != second.Revision)
            {
                // The operands are reversed so that the higher revision sorts first.
                return second.Revision.CompareTo(first.Revision);
            }

            // Ordinal comparison of the ids gives a culture-independent final tie-break, so
            // equal-breadth systems sort the same on every machine.
            return string.Compare(first.Id, second.Id, StringComparison.Ordinal);
        }

        /// <summary>
        /// Same document: both carry the same system reference from the same manufacturer. A system
        /// without a reference is never taken as the same document as another.
        /// </summary>
        private static bool SameDocument(TestedSystem first, TestedSystem second)
        {
            // A blank reference stops the match before the comparisons run. Otherwise two
            // reference-less systems from one manufacturer would be treated as editions of each
            // other.
            return !string.IsNullOrWhiteSpace(first.SystemReference)
                && string.Equals(first.SystemReference, second.SystemReference, StringComparison.OrdinalIgnoreCase)
                && string.Equals(first.ManufacturerId, second.ManufacturerId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sums how wide, deep and tall the documented applicability range is, in millimetres: the
        /// narrowest host row, the narrowest service row and the opening's own dimensions. A dimension
        /// that declares no bound is taken as far beyond anything stated, and so as broader than a
        /// finite range.
        /// </summary>
        public static double Breadth(TestedSystem system)
        {
            // A null system reads as the broadest possible, which would place it after every real
            // system if breadth alone were compared.
            if (system == null)
            {
                return double.MaxValue;
            }

            // The total is host plus service plus opening. For example, a host of 100–150 mm (50),
            // a 20–40 mm pipe with no width or height bounds (20 + 20000 + 20000) and an opening
            // with only a width of 0–200 mm (200 + 4 × 20000) total 120270.
            return Narrowest(
                system.HostSpecs,
                host => Span(host.ThicknessMillimetres)) +
            Narrowest(
                system.ServiceSpecs,
                service => Span(service.OuterDiameterMillimetres)
                    + Span(service.WidthMillimetres)
                    + Span(service.HeightMillimetres)) +
            (Span(system.OpeningSpec.WidthMillimetres)
                + Span(system.OpeningSpec.HeightMillimetres)
                + Span(system.OpeningSpec.DiameterMillimetres)
                + Span(system.OpeningSpec.AnnularGapMillimetres)
                + Span(system.OpeningSpec.MinimumClearanceMillimetres));
        }

        /// <summary>
        /// The narrowest measurement any row declares, or the cap <see cref="Unstated"/> when there are
        /// no rows to measure.
        /// </summary>
        private static double Narrowest<T>(IReadOnlyList<T> rows, Func<T, double> width)
        {
            // An empty or missing row list counts as one unstated dimension, not as zero, so
            // declaring nothing never makes a system look narrow.
            if (rows == null || rows.Count == 0)
            {
                return Unstated;
            }

            // double.MaxValue marks "nothing measured yet". Rows that are all null therefore also
            // end as Unstated at the return.
            var narrowest = double.MaxValue;
            foreach (var row in rows)
            {
                // Null rows are skipped rather than counted as zero width.
                if (row == null)
                {
                    continue;
                }

                var rowWidth = width(row);
                // Only the narrowest row counts, so a system is as broad as its most restrictive
                // row. For example, rows of 50 and 200 give 50.
                if (rowWidth < narrowest)
                {
                    narrowest = rowWidth;
                }
            }

            // This guard relies on no row width itself equalling double.MaxValue. Span never
            // returns more than 20000 per dimension, so that holds.
            return narrowest == double.MaxValue ? Unstated : narrowest;
        }

        /// <summary>
        /// How far a dimension extends, capped: a spec that states no bound extends far beyond
        /// anything stated, capped rather than infinite so that it remains comparable, and one
        /// bounded on only one side counts as <see cref="Unstated"/>.
        /// </summary>
        private static double Span(BoundedSpec spec)
        {
            // A spec with no bound on either side scores 20000, twice Unstated, so it ranks
            // broader than a one-sided bound. It stays finite so that sums remain comparable.
            if (spec.IsUnbounded)
            {
                return 20000.0;
            }

            // A minimum above the maximum clamps to 0 rather than going negative. For example,
            // 40–25 gives 0, and 25–40 gives 15.
            return spec.IsFullyBounded ? Math.Max(0.0, spec.Maximum.Value - spec.Minimum.Value) : Unstated;
        }
    }
}
