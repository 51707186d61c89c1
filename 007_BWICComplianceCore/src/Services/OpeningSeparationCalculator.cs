using System;
using System.Collections.Generic;
using System.Globalization;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Measures how far each opening is from the nearest other opening in the same host.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Sibling of <see cref="ServiceSeparationCalculator"/>, which measures between services inside
    /// one opening. This one measures between openings, each taken as its bounding box, and only
    /// between openings in the same construction: two holes in different walls are not a spacing any
    /// tested system is written against.
    /// </para>
    /// <para>
    /// An opening alone in its host gets no figure, because the scan may not have covered the whole
    /// host. A sibling with no box makes the figure unestablished rather than a minimum over the rest,
    /// since the unmeasured one could be the closest.
    /// </para>
    /// </remarks>
    public static class OpeningSeparationCalculator
    {
        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        /// <summary>
        /// The figure for every opening that shares a host with another, keyed by <see cref="Key"/>
        /// of the opening's reference. An opening shares every construction it passes through: its
        /// host and the others it also crosses, so a riser is a neighbour in each slab it goes through.
        /// </summary>
        public static IReadOnlyDictionary<string, ProximityFigure> Measure(IReadOnlyList<OpeningConfiguration> configurations)
        {
            if (configurations == null)
            {
                throw new ArgumentNullException(nameof(configurations));
            }

            // Openings are listed under each of their hosts' keys, in the order they were given.
            var byHost = new Dictionary<string, List<OpeningConfiguration>>(StringComparer.Ordinal);
            var hostsOf = new List<(OpeningConfiguration Configuration, List<string> Hosts)>();
            foreach (OpeningConfiguration configuration in configurations)
            {
                if (configuration?.Host?.Ref == null || configuration.Opening?.Ref == null)
                {
                    continue;
                }

                var hosts = new List<string> { Key(configuration.Host.Ref) };
                foreach (HostConstruction crossed in configuration.AlsoCrossed)
                {
                    if (crossed?.Ref != null && !hosts.Contains(Key(crossed.Ref)))
                    {
                        hosts.Add(Key(crossed.Ref));
                    }
                }

                foreach (string host in hosts)
                {
                    if (!byHost.TryGetValue(host, out List<OpeningConfiguration>? members))
                    {
                        members = new List<OpeningConfiguration>();
                        byHost[host] = members;
                    }

                    members.Add(configuration);
                }

                hostsOf.Add((configuration, hosts));
            }

            var figures = new Dictionary<string, ProximityFigure>(StringComparer.Ordinal);
            foreach ((OpeningConfiguration configuration, List<string> hosts) in hostsOf)
            {
                var neighbours = new List<OpeningConfiguration>();
                foreach (string host in hosts)
                {
                    foreach (OpeningConfiguration other in byHost[host])
                    {
                        if (!ReferenceEquals(other, configuration) && !neighbours.Contains(other))
                        {
                            neighbours.Add(other);
                        }
                    }
                }

                if (neighbours.Count > 0)
                {
                    figures[Key(configuration.Opening.Ref)] = Nearest(configuration.Opening, neighbours);
                }
            }

            return figures;
        }

        /// <summary>
        /// The key an opening or host is looked up by: its model's key and its unique id, so the same
        /// unique id in two linked copies of a model stays two elements.
        /// </summary>
        public static string Key(ElementRef reference)
        {
            if (reference == null)
            {
                throw new ArgumentNullException(nameof(reference));
            }

            string model = reference.Source?.Key ?? string.Empty;
            return model + "|" + (reference.UniqueId ?? string.Empty);
        }

        /// <summary>
        /// The clear distance between two boxes: zero where they touch or overlap, else the straight
        /// line between their nearest faces, edges or corners.
        /// </summary>
        public static double Between(Box3 first, Box3 second)
        {
            double dx = Gap(first.Min.X, first.Max.X, second.Min.X, second.Max.X);
            double dy = Gap(first.Min.Y, first.Max.Y, second.Min.Y, second.Max.Y);
            double dz = Gap(first.Min.Z, first.Max.Z, second.Min.Z, second.Max.Z);
            return Math.Sqrt((dx * dx) + (dy * dy) + (dz * dz));
        }

        private static ProximityFigure Nearest(BwicOpening opening, IReadOnlyList<OpeningConfiguration> neighbours)
        {
            if (opening.BoundingBox is null)
            {
                return ProximityFigure.Unestablished(
                    "this opening has no bounding box, so its distance to the other openings in its host could not be measured");
            }

            double best = double.MaxValue;
            BwicOpening? nearest = null;
            foreach (OpeningConfiguration other in neighbours)
            {
                if (other.Opening.BoundingBox is null)
                {
                    return ProximityFigure.Unestablished(
                        "opening " + Name(other.Opening) + " in the same host has no bounding box and may be the closer one, " +
                        "so the distance to the nearest opening could not be established");
                }

                double distance = Between(opening.BoundingBox.Value, other.Opening.BoundingBox.Value);
                // Strictly closer replaces the nearest, so on a tie the one met first is named.
                if (distance < best)
                {
                    best = distance;
                    nearest = other.Opening;
                }
            }

            return ProximityFigure.At(
                Length.FromMillimetres(best),
                "to opening " + Name(nearest!) + ", measured between the bounding boxes of openings sharing a host");
        }

        private static string Name(BwicOpening opening)
        {
            // A blank mark still names something the reader can find: the element id.
            return string.IsNullOrWhiteSpace(opening.OpeningMark)
                ? "id " + opening.Ref.Id.ToString(Culture)
                : "'" + opening.OpeningMark + "'";
        }

        private static double Gap(double firstMin, double firstMax, double secondMin, double secondMax)
        {
            // Positive only when the ranges are apart; overlapping ranges give zero.
            return Math.Max(0d, Math.Max(secondMin - firstMax, firstMin - secondMax));
        }
    }
}
