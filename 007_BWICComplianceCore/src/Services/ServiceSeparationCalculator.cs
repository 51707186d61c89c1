using System.Collections.Generic;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services;

/// <summary>
/// Measures how close service silhouettes come to each other in one plane.
/// </summary>
/// <remarks>
/// <para>
/// An indicative figure: each service is taken as its silhouette in the
/// plane, a core rectangle plus a radius.
/// </para>
/// </remarks>
public static class ServiceSeparationCalculator
{
    /// <summary>
    /// The smallest clear distance between any two of them, or null with
    /// fewer than two. The caller applies its own materiality floor.
    /// </summary>
    /// <param name="services">The penetrating services' silhouettes, core
    /// plus an optional radius each, in one plane's XY frame.</param>
    public static Length? Minimum(
        IReadOnlyList<PlanarExtent>? services)
    {
        if (services == null)
        {
            // Null throws here, unlike the grouping helpers, but fewer than two silhouettes
            // returns null.
            throw new System.ArgumentNullException(nameof(services));
        }

        if (services.Count < 2)
        {
            return null;
        }

        double best = double.MaxValue;
        // Every pair is compared once, so cost grows with the square of the count.
        for (int first = 0; first < services.Count - 1; first++)
        {
            for (int second = first + 1; second < services.Count; second++)
            {
                best = System.Math.Min(
                    best,
                    Between(services[first], services[second]));
            }
        }

        // Reached only with two or more services, so best has always been lowered by then.
        return best == double.MaxValue ? (Length?)null : Length.FromMillimetres(best);
    }

    /// <summary>
    /// The clear distance between two silhouettes, millimetres: the gap
    /// between their cores less each one's radius, never below zero.
    /// </summary>
    /// <param name="first">One service's silhouette.</param>
    /// <param name="second">The other's.</param>
    public static double Between(
        PlanarExtent first,
        PlanarExtent second)
    {
        double gapX = Gap(first.CoreMinX, first.CoreMaxX, second.CoreMinX, second.CoreMaxX);
        double gapY = Gap(first.CoreMinY, first.CoreMaxY, second.CoreMinY, second.CoreMaxY);

        double cores;
        // Overlapping on both axes means the cores touch, so the gap is zero.
        if (gapX <= 0d && gapY <= 0d)
        {
            cores = 0d;
        }
        else if (gapX <= 0d)
        {
            cores = gapY;
        }
        else if (gapY <= 0d)
        {
            cores = gapX;
        }
        else
        {
            // Diagonal neighbours: gaps of 30 and 40 give a core gap of 50; radii of 10 and 15
            // leave 25 clear.
            cores = System.Math.Sqrt((gapX * gapX) + (gapY * gapY));
        }

        // Clamped at zero, so overlapping silhouettes read as touching, never as a negative
        // distance.
        double clear = cores - first.Radius - second.Radius;

        return clear > 0d ? clear : 0d;
    }

    private static double Gap(
        double firstMin,
        double firstMax,
        double secondMin,
        double secondMax)
    {
        // Positive only when the ranges are apart; overlapping ranges give zero.
        return System.Math.Max(
            0d,
            System.Math.Max(secondMin - firstMax, firstMin - secondMax));
    }
}
