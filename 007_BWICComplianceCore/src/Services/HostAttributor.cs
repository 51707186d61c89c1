using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Chooses the construction an opening sits in from the ones around its point.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A construction thinner than the opening is tall cannot have it as a hole, whatever its box
    /// says: the slab a wall opening rests on holds the opening's point within a tolerance and is
    /// still not its host. Those are set aside first.
    /// </para>
    /// <para>
    /// Of the rest, the one holding the point deepest - nearest its own mid-plane - is chosen. Where
    /// two hold it about equally, at a junction of two walls, the choice is said to be ambiguous so it
    /// goes for review instead of being trusted.
    /// </para>
    /// </remarks>
    public static class HostAttributor
    {
        /// <summary>How much deeper the chosen footprint must hold the point than the next for the choice to be decisive.</summary>
        public const double DecisiveMargin = 0.25d;

        /// <summary>Slack, in millimetres, for an opening drawn a hair taller than its wall.</summary>
        private const double HeightToleranceMillimetres = 1d;

        /// <summary>
        /// Picks the footprint that holds <paramref name="point"/> deepest among those an opening
        /// <paramref name="openingHeightMillimetres"/> tall can be a hole in.
        /// </summary>
        /// <param name="point">The opening's point, in host millimetres.</param>
        /// <param name="footprints">The candidates; the choice's Index points into this list.</param>
        /// <param name="toleranceMillimetres">How far outside a footprint the point may lie and still be held by it. Zero holds it strictly.</param>
        /// <param name="openingHeightMillimetres">The opening's height; null sets no footprint aside.</param>
        public static HostChoice Choose(
            Point3 point,
            IReadOnlyList<HostFootprint> footprints,
            double toleranceMillimetres,
            double? openingHeightMillimetres)
        {
            if (footprints == null)
            {
                throw new ArgumentNullException(nameof(footprints));
            }

            int best = -1;
            double bestDepth = double.NegativeInfinity;
            double runnerUp = double.NegativeInfinity;
            int containing = 0;

            for (int i = 0; i < footprints.Count; i++)
            {
                HostFootprint footprint = footprints[i];
                if (footprint == null)
                {
                    continue;
                }

                if (openingHeightMillimetres is double height && CannotSpan(footprint, height))
                {
                    continue;
                }

                double depth = footprint.Depth(point, toleranceMillimetres);
                if (double.IsNaN(depth))
                {
                    continue;
                }

                containing++;
                // Strictly deeper replaces the pick, so on a tie the earlier footprint keeps it and
                // the tie shows as an ambiguous choice.
                if (depth > bestDepth)
                {
                    runnerUp = bestDepth;
                    bestDepth = depth;
                    best = i;
                }
                else if (depth > runnerUp)
                {
                    runnerUp = depth;
                }
            }

            if (best < 0)
            {
                return HostChoice.None;
            }

            HostAttributionQuality quality = containing == 1
                ? HostAttributionQuality.Sole
                : bestDepth - runnerUp >= DecisiveMargin
                    ? HostAttributionQuality.Decisive
                    : HostAttributionQuality.Ambiguous;

            return new HostChoice(best, quality, containing, bestDepth);
        }

        /// <summary>
        /// How deep inside <paramref name="footprint"/> the point sits: 1 on its mid-plane, 0 on a face,
        /// NaN outside it.
        /// </summary>
        public static double DepthOf(Point3 point, HostFootprint footprint)
        {
            if (footprint == null)
            {
                throw new ArgumentNullException(nameof(footprint));
            }

            return footprint.Depth(point, 0d);
        }

        /// <summary>
        /// Whether the construction stands too short for an opening
        /// <paramref name="openingHeightMillimetres"/> tall to be a hole in it.
        /// </summary>
        public static bool CannotSpan(HostFootprint footprint, double openingHeightMillimetres)
        {
            if (footprint == null)
            {
                throw new ArgumentNullException(nameof(footprint));
            }

            // A height that is not positive constrains nothing.
            return openingHeightMillimetres > 0d
                && footprint.HeightMillimetres + HeightToleranceMillimetres < openingHeightMillimetres;
        }
    }
}
