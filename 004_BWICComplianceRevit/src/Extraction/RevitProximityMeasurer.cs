/*
 * Measures, for each opening, how far it stands from its host's nearest free edge, the nearest
 * door or window and the nearest floor slab, all from bounding boxes. Measure first indexes every
 * visible wall, floor, ceiling, roof, door and window from the models that read hosts into two
 * lists, then runs three linear searches per opening over those shared lists. FreeEdge and Slab
 * both use the tolerance from the settings to decide what touches, while Nearest does not; each
 * search's result is dropped when it lies beyond the fixed five-metre reach. Results come back one
 * per configuration, in input order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.Revit.Versioning;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// Measures what surrounds each opening, between bounding boxes in this model's coordinates: the
/// nearest free edge of its host (one no other construction continues from), the nearest door or
/// window, and the nearest slab above or below it. Each search reaches five metres; finding
/// nothing within that is an answer, a search that could not run is not.
/// </summary>
internal sealed class RevitProximityMeasurer : IProximityMeasurer
{
    /// <summary>How far each search reaches, in millimetres.</summary>
    private const double ReachMillimetres = 5000d;

    /// <summary>
    /// The categories that can host an opening or continue a host at its edge; Slab narrows this
    /// list to floors only.
    /// </summary>
    private static readonly BuiltInCategory[] Constructions =
    {
        BuiltInCategory.OST_Walls,
        BuiltInCategory.OST_Floors,
        BuiltInCategory.OST_Ceilings,
        BuiltInCategory.OST_Roofs,
    };

    /// <summary>
    /// The categories Nearest measures to; they are kept in their own list, so they never block a
    /// free edge.
    /// </summary>
    private static readonly BuiltInCategory[] DoorsAndWindows =
    {
        BuiltInCategory.OST_Doors,
        BuiltInCategory.OST_Windows,
    };

    /// <summary>
    /// The invariant culture keeps the decimal point in "5 m" and similar notes the same whatever
    /// the machine's locale.
    /// </summary>
    private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

    private readonly IRevitTaskRunner _taskRunner;
    private readonly IRevitVersionAdapter _versionAdapter;
    private readonly ModelSourceRegistry _registry;
    private readonly GeometryService _geometry;
    private readonly IAppLogger _logger;

    public RevitProximityMeasurer(
        IRevitTaskRunner taskRunner,
        IRevitVersionAdapter versionAdapter,
        ModelSourceRegistry registry,
        GeometryService geometry,
        IAppLogger logger)
    {
        _taskRunner = taskRunner ?? throw new ArgumentNullException(nameof(taskRunner));
        _versionAdapter = versionAdapter ?? throw new ArgumentNullException(nameof(versionAdapter));
        _registry = registry ?? throw new ArgumentNullException(nameof(registry));
        _geometry = geometry ?? throw new ArgumentNullException(nameof(geometry));
        _logger = (logger ?? throw new ArgumentNullException(nameof(logger))).ForScope(nameof(RevitProximityMeasurer));
    }

    /// <summary>
    /// Checks the arguments on the calling thread, swaps a null reporter for one that does nothing,
    /// and then hands the work to the task runner, which supplies the Revit context.
    /// </summary>
    public Task<IReadOnlyList<ProximityMeasurement>> MeasureAsync(
        IReadOnlyList<OpeningConfiguration> configurations,
        IntersectionSettings settings,
        IProgressReporter progress,
        CancellationToken cancellationToken = default)
    {
        if (configurations is null) throw new ArgumentNullException(nameof(configurations));
        if (settings is null) throw new ArgumentNullException(nameof(settings));

        var reporter = progress ?? NullProgressReporter.Instance;
        return _taskRunner.RunAsync(context => Measure(context, configurations, settings, reporter, cancellationToken), cancellationToken);
    }

    private IReadOnlyList<ProximityMeasurement> Measure(
        IRevitContext context,
        IReadOnlyList<OpeningConfiguration> configurations,
        IntersectionSettings settings,
        IProgressReporter progress,
        CancellationToken cancellationToken)
    {
        // Fails the whole batch at once when no document is open, rather than failing each opening
        // separately.
        _ = ((Interop.RevitContext)context).Document ?? throw new InvalidOperationException("No document is open.");

        // Everything the searches look for, read once from every model read for hosts.
        var constructions = new List<Neighbour>();
        var openings = new List<Neighbour>();
        // Only entries that read hosts are indexed, so a model searched for services alone
        // contributes no edges, doors or slabs.
        foreach (ModelSourceRegistry.Entry entry in _registry.Searched)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!entry.ReadsHosts)
            {
                continue;
            }
            // Everything is indexed once, before any opening is looked at, and every search
            // afterwards scans these same two lists.
            Index(entry, Constructions, constructions);
            Index(entry, DoorsAndWindows, openings);
        }

        // This tolerance is how close two ranges must come to count as touching in FreeEdge and
        // Slab; it is separate from the five-metre reach.
        Length tolerance = Length.FromMillimetres(settings.HostSearchToleranceMillimetres);
        var measured = new List<ProximityMeasurement>(configurations.Count);
        int edges = 0, doors = 0, slabs = 0;
        foreach (OpeningConfiguration configuration in configurations)
        {
            cancellationToken.ThrowIfCancellationRequested();
            BwicOpening opening = configuration.Opening;
            if (opening.BoundingBox is null)
            {
                const string note = "The opening has no bounding box, so nothing around it could be measured.";
                // All three "nothing found" flags stay false here, because no search ran, so a
                // missing value here must not be read as "none nearby".
                measured.Add(new ProximityMeasurement(null, false, note, null, false, note, null, false, note));
                progress.Advance(1, opening.OpeningMark);
                continue;
            }

            Box3 box = opening.BoundingBox.Value;
            Length? toEdge = FreeEdge(configuration, box, constructions, tolerance, out bool noEdge, out string edgeNote);
            Length? toDoor = Nearest(box, openings, out string? doorName);
            Length? toSlab = Slab(configuration, box, constructions, tolerance, out string? slabName);
            // These counts include only values actually found; they feed the log line alone.
            edges += toEdge.HasValue ? 1 : 0;
            doors += toDoor.HasValue ? 1 : 0;
            slabs += toSlab.HasValue ? 1 : 0;

            // For the door and the slab, a missing value always means the search found nothing
            // within reach. For the edge, the flag comes from FreeEdge, because a missing or
            // unseen host also yields null without establishing anything.
            measured.Add(new ProximityMeasurement(
                toEdge,
                noEdge,
                edgeNote,
                toDoor,
                !toDoor.HasValue,
                toDoor.HasValue
                    ? "Measured between the bounding boxes of the opening and " + doorName + "."
                    : "No door or window lies within " + Metres(ReachMillimetres) + " of the opening.",
                toSlab,
                !toSlab.HasValue,
                toSlab.HasValue
                    ? "Measured vertically from the opening's box to " + slabName + "."
                    : "No floor lies above or below the opening within " + Metres(ReachMillimetres) + "."));
            progress.Advance(1, opening.OpeningMark);
        }

        _logger.Info(
            $"Surroundings of {configurations.Count} opening(s) measured against {constructions.Count} construction(s) and " +
            $"{openings.Count} door(s) or window(s): {edges} with a free edge, {doors} with a door or window and " +
            $"{slabs} with a slab within {Metres(ReachMillimetres)}.");
        return measured;
    }

    /// <summary>Adds every visible element of the categories, with its box in this model's coordinates.</summary>
    private void Index(ModelSourceRegistry.Entry entry, BuiltInCategory[] categories, List<Neighbour> into)
    {
        // WhereElementIsNotElementType drops family and type definitions, so only placed instances
        // are collected.
        FilteredElementCollector collector = entry.Visibility.Collector(entry.Document)
            .WherePasses(new ElementMulticategoryFilter(categories))
            .WhereElementIsNotElementType();
        foreach (Element element in collector)
        {
            if (!entry.Visibility.IsVisible(element))
            {
                continue;
            }
            // Elements with no readable box cannot be measured to, so they are not searched.
            Box3? box = GeometryTransforms.TryReadBoundingBox(element, entry.Transform);
            if (box is not null)
            {
                into.Add(new Neighbour(element, entry, box.Value));
            }
        }
    }

    /// <summary>
    /// The distance from the opening to the nearest edge of its host's face that no other
    /// construction continues from: the wall's ends, its head and its foot; a slab's sides.
    /// </summary>
    private Length? FreeEdge(
        OpeningConfiguration configuration,
        Box3 box,
        List<Neighbour> constructions,
        Length tolerance,
        out bool noEdge,
        out string note)
    {
        noEdge = false;
        HostConstruction? host = configuration.Host;
        if (host is null)
        {
            note = "The opening has no host, so there is no edge to measure to.";
            return null;
        }
        Neighbour? found = null;
        foreach (Neighbour candidate in constructions)
        {
            // The host is matched on both its model and its UniqueId, so an element with the same
            // id in a different linked model is never taken for it.
            if (candidate.Entry.Source.Equals(host.Ref.Source) && candidate.Element.UniqueId == host.Ref.UniqueId)
            {
                found = candidate;
                break;
            }
        }
        if (found is null)
        {
            note = "The host " + host.Ref + " is not among the constructions the scan can see, so its edges were not measured.";
            return null;
        }

        Neighbour wall = found.Value;
        // The frame is built from the host wall, so "across", "up" and "through" follow the wall's
        // own run.
        OpeningFrame frame = OpeningFrame.Of(box, wall.Element, wall.Entry.Transform);
        OpeningFrame.Span hole = frame.Measure(box);
        // The host's body where it can be read, its box where not.
        OpeningFrame.Span face = frame.Measure(_geometry.GetSolid(wall.Element, wall.Entry.Source, wall.Entry.Transform))
            ?? frame.Measure(wall.Box);

        // This reach is the tolerance from the settings, not the five-metre limit checked further
        // down.
        double reach = tolerance.Millimetres;
        // Each distance runs from the opening to the matching edge of the face, and it is positive
        // while the opening lies inside that face. Every side starts out as free until a
        // construction that continues the host is found there.
        var sides = new (string Name, double Distance, bool Free)[]
        {
            ("left", hole.AcrossMin - face.AcrossMin, true),
            ("right", face.AcrossMax - hole.AcrossMax, true),
            ("bottom", hole.UpMin - face.UpMin, true),
            ("top", face.UpMax - hole.UpMax, true),
        };
        foreach (Neighbour other in constructions)
        {
            // The host itself is skipped by object identity, so it cannot mark its own edges as
            // continued.
            if (ReferenceEquals(other.Element, wall.Element))
            {
                continue;
            }
            OpeningFrame.Span s = frame.Measure(other.Box);
            // Another construction continues the host at an edge when it meets that edge, lies
            // over the host's depth, and runs alongside the opening.
            if (!Meets(s.ThroughMin, s.ThroughMax, face.ThroughMin, face.ThroughMax, reach))
            {
                continue;
            }
            // besideAcross means the other construction overlaps the opening's height, so it can
            // continue the left or right edge. besideUp means it overlaps the opening's width, so
            // it can continue the bottom or top edge.
            bool besideAcross = Meets(s.UpMin, s.UpMax, hole.UpMin, hole.UpMax, reach);
            bool besideUp = Meets(s.AcrossMin, s.AcrossMax, hole.AcrossMin, hole.AcrossMax, reach);
            // Passing the same value twice tests against a single point. For example, with a face
            // AcrossMin of 0 and a reach of 50, a wall spanning -200 to 10 meets it, because -200
            // ≤ 50 and 0 ≤ 60, so the left side is no longer free.
            if (besideAcross && Meets(s.AcrossMin, s.AcrossMax, face.AcrossMin, face.AcrossMin, reach)) sides[0].Free = false;
            if (besideAcross && Meets(s.AcrossMin, s.AcrossMax, face.AcrossMax, face.AcrossMax, reach)) sides[1].Free = false;
            if (besideUp && Meets(s.UpMin, s.UpMax, face.UpMin, face.UpMin, reach)) sides[2].Free = false;
            if (besideUp && Meets(s.UpMin, s.UpMax, face.UpMax, face.UpMax, reach)) sides[3].Free = false;
        }

        string? nearest = null;
        double best = double.MaxValue;
        foreach (var side in sides)
        {
            // The comparison is strict, so on a tie the first side in left, right, bottom, top
            // order is kept.
            if (side.Free && side.Distance < best)
            {
                best = side.Distance;
                nearest = side.Name;
            }
        }
        if (nearest is null || best > ReachMillimetres)
        {
            // Every edge runs on into another construction, or the free ones are out of reach.
            noEdge = true;
            note = nearest is null
                ? "Every edge of the host's face runs on into another construction, so it has no free edge."
                : "No free edge of the host lies within " + Metres(ReachMillimetres) + " of the opening.";
            return null;
        }
        note = "Measured in the host's face (" + frame.Basis + ") to its free " + nearest + " edge.";
        // A negative distance, where the opening's box reaches past the face, is reported as zero.
        return Length.FromMillimetres(Math.Max(0d, best));
    }

    /// <summary>
    /// The nearest floor above or below the opening, other than its own host, that lies over it in
    /// plan or meets the face of its wall within the tolerance.
    /// </summary>
    private Length? Slab(OpeningConfiguration configuration, Box3 box, List<Neighbour> constructions, Length tolerance, out string? name)
    {
        name = null;
        double reach = tolerance.Millimetres;
        double best = double.MaxValue;
        foreach (Neighbour candidate in constructions)
        {
            // IsHost keeps the opening's own floor from being reported as the slab next to it.
            if (!IsCategory(candidate.Element, BuiltInCategory.OST_Floors) || IsHost(configuration, candidate))
            {
                continue;
            }
            Box3 slab = candidate.Box;
            // Over the opening in plan, whether it is above or below.
            if (!Meets(slab.Min.X, slab.Max.X, box.Min.X, box.Max.X, reach) || !Meets(slab.Min.Y, slab.Max.Y, box.Min.Y, box.Max.Y, reach))
            {
                continue;
            }
            // A slab whose top is at 3000 with the opening's bottom at 3400 gives a gap of 400.
            // Any vertical overlap gives a gap of 0.
            double gap = slab.Max.Z <= box.Min.Z
                ? box.Min.Z - slab.Max.Z
                : slab.Min.Z >= box.Max.Z ? slab.Min.Z - box.Max.Z : 0d;
            if (gap < best)
            {
                best = gap;
                name = Describe(candidate);
            }
        }
        // With no floor in the list, best stays at double.MaxValue, so the result is null and the
        // name stays null.
        return best <= ReachMillimetres ? Length.FromMillimetres(best) : null;
    }

    /// <summary>The smallest clear distance between the opening's box and any of the neighbours, within reach.</summary>
    private static Length? Nearest(Box3 box, List<Neighbour> neighbours, out string? name)
    {
        name = null;
        double best = double.MaxValue;
        foreach (Neighbour candidate in neighbours)
        {
            // Each axis gives the gap between the two boxes on that axis, or zero where they
            // overlap. For example, gaps of 300 on x, 0 on y and 400 on z give a clear distance of
            // 500.
            double dx = Math.Max(0d, Math.Max(candidate.Box.Min.X - box.Max.X, box.Min.X - candidate.Box.Max.X));
            double dy = Math.Max(0d, Math.Max(candidate.Box.Min.Y - box.Max.Y, box.Min.Y - candidate.Box.Max.Y));
            double dz = Math.Max(0d, Math.Max(candidate.Box.Min.Z - box.Max.Z, box.Min.Z - candidate.Box.Max.Z));
            double gap = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (gap < best)
            {
                best = gap;
                name = Describe(candidate);
            }
        }
        return best <= ReachMillimetres ? Length.FromMillimetres(best) : null;
    }

    /// <summary>Whether the range [a0, a1] comes within <paramref name="reach"/> of [b0, b1].</summary>
    private static bool Meets(double a0, double a1, double b0, double b1, double reach)
        => a0 <= b1 + reach && b0 <= a1 + reach;

    /// <summary>
    /// The category is matched by comparing the numeric value of its id with the built-in enum
    /// value, read through the version adapter.
    /// </summary>
    private bool IsCategory(Element element, BuiltInCategory category)
        => element.Category is not null && _versionAdapter.GetElementIdValue(element.Category.Id) == (long)category;

    private static bool IsHost(OpeningConfiguration configuration, Neighbour candidate)
        => configuration.Host is not null
           && candidate.Entry.Source.Equals(configuration.Host.Ref.Source)
           && candidate.Element.UniqueId == configuration.Host.Ref.UniqueId;

    private static string Describe(Neighbour neighbour)
        => (neighbour.Element.Category?.Name ?? "?") + ": " + neighbour.Element.Name + " [id " + neighbour.Element.Id + "] in " + neighbour.Entry.Source.DisplayName;

    /// <summary>
    /// For example, 5000 becomes "5 m" and 2500 becomes "2.5 m".
    /// </summary>
    private static string Metres(double millimetres) => (millimetres / 1000d).ToString("0.#", Culture) + " m";

    /// <summary>Something measured to, with its box in this model's coordinates.</summary>
    private readonly struct Neighbour
    {
        public Neighbour(Element element, ModelSourceRegistry.Entry entry, Box3 box)
        {
            Element = element;
            Entry = entry;
            Box = box;
        }

        public Element Element { get; }

        public ModelSourceRegistry.Entry Entry { get; }

        public Box3 Box { get; }
    }
}
