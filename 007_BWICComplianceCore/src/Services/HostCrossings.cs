using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Finds the constructions an opening passes right through: a sleeve through a slab, or a riser
    /// shaft through the slabs of several storeys.
    /// </summary>
    /// <remarks>
    /// An opening passes through a construction when it stands taller than the construction is thick,
    /// its middle lies on the construction in plan, and its box covers at least half of the
    /// construction's thickness. A wall opening resting on the slab below it touches that slab and
    /// spans none of it, so the slab is not a crossing; a wall beside a shaft is not under the shaft's
    /// middle, so it is not one either.
    /// </remarks>
    public static class HostCrossings
    {
        /// <summary>Slack, in millimetres, for a box modelled a hair short of a face.</summary>
        private const double FaceToleranceMillimetres = 1d;

        /// <summary>The least part of the thickness the opening must span to be passing through it.</summary>
        private const double LeastFractionSpanned = 0.5d;

        /// <summary>
        /// Whether an opening <paramref name="openingHeightMillimetres"/> tall stands taller than the
        /// construction is thick, and so can be a hole right through it rather than a hole in it.
        /// </summary>
        public static bool IsPassingThrough(HostFootprint footprint, double openingHeightMillimetres)
        {
            if (footprint == null)
            {
                throw new ArgumentNullException(nameof(footprint));
            }

            // A height that is not positive passes through nothing. The slack lets a sleeve cut to the
            // slab's own thickness still count.
            return openingHeightMillimetres > 0d
                && footprint.HeightMillimetres > 0d
                && footprint.HeightMillimetres <= openingHeightMillimetres + FaceToleranceMillimetres;
        }

        /// <summary>
        /// Every footprint the opening's box passes through, the one to assess first: clear-through
        /// crossings before partial ones, then the larger part of the thickness spanned, then the lower
        /// construction, then list order.
        /// </summary>
        /// <param name="opening">The opening's box, in host millimetres.</param>
        /// <param name="footprints">The candidates; each crossing's Index points into this list.</param>
        public static IReadOnlyList<HostCrossing> Find(Box3 opening, IReadOnlyList<HostFootprint> footprints)
        {
            if (footprints == null)
            {
                throw new ArgumentNullException(nameof(footprints));
            }

            double centreX = (opening.Min.X + opening.Max.X) / 2d;
            double centreY = (opening.Min.Y + opening.Max.Y) / 2d;

            var crossings = new List<HostCrossing>();
            for (int i = 0; i < footprints.Count; i++)
            {
                HostFootprint footprint = footprints[i];
                if (footprint == null)
                {
                    continue;
                }

                double thickness = footprint.HeightMillimetres;
                if (thickness <= 0d || !footprint.ContainsInPlan(centreX, centreY, 0d))
                {
                    continue;
                }

                double spanned = Math.Min(opening.Max.Z, footprint.Box.Max.Z) - Math.Max(opening.Min.Z, footprint.Box.Min.Z);
                if (spanned <= 0d || spanned < thickness * LeastFractionSpanned)
                {
                    continue;
                }

                bool clear = opening.Min.Z <= footprint.Box.Min.Z + FaceToleranceMillimetres
                    && opening.Max.Z >= footprint.Box.Max.Z - FaceToleranceMillimetres;
                crossings.Add(new HostCrossing(i, Math.Min(spanned, thickness), thickness, clear));
            }

            // The sort is stable through the index tie-break, so the same model always puts the same
            // construction first.
            crossings.Sort((a, b) =>
            {
                if (a.IsClearThrough != b.IsClearThrough)
                {
                    return a.IsClearThrough ? -1 : 1;
                }

                int byFraction = b.Fraction.CompareTo(a.Fraction);
                if (byFraction != 0)
                {
                    return byFraction;
                }

                int byLevel = footprints[a.Index].Box.Min.Z.CompareTo(footprints[b.Index].Box.Min.Z);
                return byLevel != 0 ? byLevel : a.Index.CompareTo(b.Index);
            });

            return crossings;
        }
    }
}
