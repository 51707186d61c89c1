using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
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
/// Determines what each opening pierces. Strategies, in order:
/// <list type="number">
///   <item><description>Geometry: every construction the opening's body passes through.</description></item>
///   <item><description>The host Revit itself reports, when it is a construction.</description></item>
///   <item><description>Containment: the construction whose body holds the opening's point.
///   This is how openings in linked models are attributed, which Revit's hosting cannot know about.</description></item>
///   <item><description>The construction the opening's box overlaps most, flagged for review.</description></item>
/// </list>
/// </summary>
internal sealed class RevitHostResolver : IHostResolver
{
    private static readonly BuiltInCategory[] HostCategories =
    {
        BuiltInCategory.OST_Walls,
        BuiltInCategory.OST_Floors,
        BuiltInCategory.OST_Ceilings,
        BuiltInCategory.OST_Roofs,
        BuiltInCategory.OST_GenericModel,
    };

    private readonly IRevitTaskRunner _taskRunner;
    private readonly ModelSourceRegistry _registry;
    private readonly GeometryService _geometry;
    private readonly HostConstructionReader _reader;
    private readonly IRevitVersionAdapter _versionAdapter;
    private readonly IAppLogger _logger;

    private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

    public RevitHostResolver(
        IRevitTaskRunner taskRunner,
        IRevitVersionAdapter versionAdapter,
        ModelSourceRegistry registry,
        GeometryService geometry,
        IAppLogger logger)
    {
        _taskRunner = taskRunner ?? throw new ArgumentNullException(nameof(taskRunner));
        _registry = registry ?? throw new ArgumentNullException(nameof(registry));
        _geometry = geometry ?? throw new ArgumentNullException(nameof(geometry));
        _versionAdapter = versionAdapter ?? throw new ArgumentNullException(nameof(versionAdapter));
        _logger = (logger ?? throw new ArgumentNullException(nameof(logger))).ForScope(nameof(RevitHostResolver));
        _reader = new HostConstructionReader(_versionAdapter, logger);
    }

    public Task<IReadOnlyList<HostAttribution>> ResolveAsync(
        IReadOnlyList<BwicOpening> openings,
        IntersectionSettings settings,
        ParameterMappingSettings mappings,
        IProgressReporter progress,
        CancellationToken cancellationToken = default)
    {
        if (openings is null) throw new ArgumentNullException(nameof(openings));
        if (mappings is null) throw new ArgumentNullException(nameof(mappings));

        var reporter = progress ?? NullProgressReporter.Instance;

        // All Revit API work runs through the task runner, which hands over the Revit context. The
        // progress reporter is never null inside Resolve.
        return _taskRunner.RunAsync(context => Resolve(context, openings, settings, mappings, reporter, cancellationToken),
            cancellationToken);
    }

    private IReadOnlyList<HostAttribution> Resolve(
        IRevitContext context,
        IReadOnlyList<BwicOpening> openings,
        IntersectionSettings settings,
        ParameterMappingSettings mappings,
        IProgressReporter progress,
        CancellationToken cancellationToken)
    {
        var factory = new HostConstructionFactory(mappings);

        // The context is cast to the concrete Revit context. The resolver therefore only works
        // with that implementation, and it fails early if no document is open.
        _ = ((Interop.RevitContext)context).Document ?? throw new InvalidOperationException("No document is open.");

        // The set the scan resolved. An empty Known means the sources were never resolved: throwing
        // rather than searching the active document, since silently widening the set would attribute
        // wrong hosts, which is worse than attributing none. An empty Searched list after resolution
        // is allowed and simply yields no candidates.
        IReadOnlyList<ModelSourceRegistry.Entry> searched = _registry.Searched;
        if (_registry.Known.Count == 0)
        {
            throw new InvalidOperationException(
                "The documents to search were not resolved before resolving hosts. This is a programming error: " +
                "the scan must resolve its model sources first.");
        }

        // --- Index the candidate constructions of everything being searched.
        // The openings are generic models too, and an opening is never its own host.
        var openingKeys = new HashSet<string>(openings.Select(o => o.Ref.Source.Key + "|" + o.Ref.UniqueId), StringComparer.Ordinal);
        var candidates = new List<IndexedHost>();

        foreach (ModelSourceRegistry.Entry entry in searched)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Entries marked as not read for hosts still appear in the searched set, but none of
            // their elements become candidates.
            if (!entry.ReadsHosts)
            {
                _logger.Debug(entry.Source.DisplayName + " is not searched for hosts.");
                continue;
            }

            Autodesk.Revit.DB.FilteredElementCollector collector =
                entry.Visibility.Collector(entry.Document)
                    .WherePasses(new ElementMulticategoryFilter(HostCategories))
                    .WhereElementIsNotElementType();

            int indexed = 0;
            foreach (Element element in collector)
            {
                // The entry's visibility rule is applied to each element as well as to the
                // collector, so elements the scan cannot see are never attributed.
                if (!entry.Visibility.IsVisible(element) || openingKeys.Contains(entry.Source.Key + "|" + element.UniqueId))
                {
                    continue;
                }

                Box3? box = GeometryTransforms.TryReadBoundingBox(element, entry.Transform);
                // Elements with no readable bounding box cannot be placed in the spatial index, so
                // they are left out as candidates altogether.
                if (box is null)
                {
                    continue;
                }

                candidates.Add(new IndexedHost(element, entry, box.Value, FootprintOf(element, entry, box.Value)));
                indexed++;
            }

            _logger.Debug($"{indexed} candidate hosts in {entry.Source.DisplayName}.");
        }

        // This only warns and does not throw. Every opening then goes through all strategies and
        // comes back unresolved.
        if (candidates.Count == 0 && openings.Count > 0)
        {
            progress.ReportWarning(
                "No walls or floors were found in anything this scan read, so no opening can be attributed to a " +
                "host. Check that a model is ticked for HOSTS in the scan settings, and — if you scanned the " +
                "active view — that walls and floors are visible in it.");
        }

        // The index is built once, after every source has been read, and the three geometric
        // strategies query this same index for each opening.
        var index = SpatialIndex<IndexedHost>.Build(
            candidates, h => h.BoundingBox);

        var attributions = new List<HostAttribution>(openings.Count);
        int revitHosts = 0, byContainment = 0, byCrossing = 0, byNearestFace = 0, unresolved = 0, ambiguous = 0;

        foreach (BwicOpening opening in openings)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // What the opening passes through comes first, and every crossed construction is kept.
            // Only where it passes through none are Revit's hosting, containment and the nearest
            // face asked, in that order.
            HostAttribution attribution = ResolveByCrossing(factory, index, opening);
            // A crossing result with no primary host is the only case that reaches the fallbacks.
            // The ?? chain stops at the first strategy that returns a host.
            if (attribution.Primary is null)
            {
                HostConstruction? host = ResolveFromRevitHost(factory, opening)
                    ?? ResolveByContainment(factory, index, opening, settings)
                    ?? ResolveByNearestFace(factory, index, opening, settings);

                attribution = HostAttribution.Of(host);
            }

            // Counted apart from the method switch, because an opening that crosses several
            // constructions is also counted once by how its primary host was resolved.
            if (attribution.CrossesSeveral) ambiguous++;

            switch (attribution.Primary?.ResolvedBy)
            {
                case HostResolutionMethod.RevitHost: revitHosts++; break;
                case HostResolutionMethod.GeometricContainment: byContainment++; break;
                case HostResolutionMethod.PassesThrough: byCrossing++; break;
                case HostResolutionMethod.NearestFace: byNearestFace++; break;
                // Openings with no primary host land here, which includes the case where every
                // strategy returned null.
                default: unresolved++; break;
            }

            attributions.Add(attribution);
            progress.Advance(1);
        }

        _logger.Info(
            $"Hosts resolved: {revitHosts} from Revit, {byContainment} by containment, " +
            $"{byCrossing} by what they pass through, {byNearestFace} by nearest face (needs review), " +
            $"{unresolved} unresolved.");

        if (ambiguous > 0)
        {
            _logger.Info(ambiguous.ToString(Culture) +
                " opening(s) pass through MORE THAN ONE construction - a shaft through the slabs of several " +
                "storeys. Each is assessed against the one it is attributed to, because a tested system is " +
                "documented for one construction and none is tested against two slabs at once; the others are " +
                "listed on the opening and in the schedule so a reviewer can see that the same riser also goes " +
                "through a slab that may be rated differently.");
        }

        return attributions;
    }

    /// <summary>
    /// Every wall or floor, anywhere in anything being searched, that the opening passes THROUGH.
    ///
    /// The first crossing is the one assessed; the others are kept beside it.
    ///
    /// This CAN return nothing: an opening with no height, or one that passes through no
    /// construction, is left to the other strategies.
    /// </summary>
    private HostAttribution ResolveByCrossing(
        HostConstructionFactory factory,
        SpatialIndex<IndexedHost> hosts,
        BwicOpening opening)
    {
        if (opening.BoundingBox is null)
        {
            return HostAttribution.None;
        }

        double? height = OpeningHeight(opening);
        // A missing, zero or negative height cannot pass through anything, so this strategy is
        // skipped rather than reporting a crossing.
        if (height is null or <= 0)
        {
            return HostAttribution.None;
        }

        var crossed = new List<IndexedHost>();
        var footprints = new List<HostFootprint>();

        foreach (IndexedHost host in hosts.Query(opening.BoundingBox.Value, Length.Zero))
        {
            // Hosts whose footprint the opening's height cannot pass through are dropped before
            // the crossing search. HostCrossings.Find then only sees constructions the opening
            // could be a hole through.
            if (!HostCrossings.IsPassingThrough(host.Footprint, height.Value))
            {
                continue;
            }

            crossed.Add(host);
            footprints.Add(host.Footprint);
        }

        if (crossed.Count == 0)
        {
            return HostAttribution.None;
        }

        System.Collections.Generic.IReadOnlyList<HostCrossing> crossings = HostCrossings.Find(
            opening.BoundingBox.Value, footprints);

        if (crossings.Count == 0)
        {
            return HostAttribution.None;
        }

        var constructions = new List<HostConstruction>(crossings.Count);
        var log = new StringBuilder();
        log.Append("Opening ").Append(opening.OpeningMark).Append(" is ")
            .Append(height.Value.ToString("0.#", Culture)).Append(" mm tall and passes through ")
            .Append(crossings.Count).Append(" slab(s):");

        foreach (HostCrossing crossing in crossings)
        {
            // A crossing's Index points into the footprints list. That list was filled in step
            // with crossed, so the same index finds the host.
            IndexedHost host = crossed[crossing.Index];
            constructions.Add(Describe(factory, host.Element, host.Entry, HostResolutionMethod.PassesThrough));
            log.Append(' ').Append(Describe(host))
                .Append(" - spans ").Append(crossing.SpannedMillimetres.ToString("0.#", Culture))
                .Append(" of ").Append(crossing.ThicknessMillimetres.ToString("0.#", Culture)).Append(" mm")
                .Append(crossing.IsClearThrough ? ", clear through;" : ", partly;");
        }

        log.Append(" Assessed against the first; the rest are reported beside it.");

        _logger.Info(log.ToString());
        // The first crossing is the primary host and the rest are its siblings. The list is never
        // empty here, because an empty crossings list returned earlier.
        return new HostAttribution(constructions[0], constructions.GetRange(1, constructions.Count - 1));
    }

    private HostConstruction? ResolveFromRevitHost(HostConstructionFactory factory, BwicOpening opening)
    {
        // An opening from a source the registry does not know has no document in which to look up
        // its Revit host; one from a source not read for hosts takes none from it, as the index does.
        if (!_registry.TryGet(opening.Ref.Source, out ModelSourceRegistry.Entry entry) || !entry.ReadsHosts)
        {
            return null;
        }

        if (!(entry.Document.GetElement(opening.Ref.UniqueId) is FamilyInstance instance))
        {
            return null;
        }

        Element? host = instance.Host;

        if (host is null || !host.IsValidObject)
        {
            return null;
        }

        // A host in any other category, such as a face-hosted family on some other element, is
        // treated as no host, and resolution moves on to containment.
        if (!IsUsableHostCategory(host))
        {
            _logger.Debug($"Revit reports '{opening.OpeningMark}' as hosted by {host.Category?.Name ?? "an element with no category"} " +
                          $"(id {host.Id}), which is not a construction. Falling through to geometry.");
            return null;
        }

        return Describe(factory, host, entry, HostResolutionMethod.RevitHost);
    }

    // Compares the category id's value through the version adapter, so it is free of the
    // ElementId differences between Revit versions.
    private bool IsUsableHostCategory(Element host)
    {
        Category? category = host.Category;
        if (category is null)
        {
            return false;
        }

        // The category id is compared by value, so a BuiltInCategory cast to long matches
        // regardless of how ElementId stores it.
        long value = _versionAdapter.GetElementIdValue(category.Id);
        foreach (BuiltInCategory candidate in HostCategories)
        {
            if (value == (long)candidate)
            {
                return true;
            }
        }

        return false;
    }

    private HostConstruction? ResolveByContainment(
        HostConstructionFactory factory,
        SpatialIndex<IndexedHost> hosts,
        BwicOpening opening,
        IntersectionSettings settings)
    {
        if (opening.BoundingBox is null)
        {
            return null;
        }

        // The drawn point where there is one, else the middle of the drawn box.
        Point3 c = opening.Location ?? opening.BoundingBox.Value.Centre;
        // Revit's internal length unit is the foot and the opening's point is in millimetres, so
        // each coordinate is divided by 304.8 (mm per foot). A centre at X = 3048 mm becomes 10
        // ft.
        var centre = new Autodesk.Revit.DB.XYZ(c.X / Length.MillimetresPerFoot, c.Y / Length.MillimetresPerFoot, c.Z / Length.MillimetresPerFoot);
        var candidates = new List<IndexedHost>();
        foreach (IndexedHost host in hosts.Query(opening.BoundingBox.Value, Length.Zero))
        {
            candidates.Add(host);
        }

        // Each candidate's body is read once; the verdicts both narrow the pool and are reported.
        var bodies = new System.Collections.Generic.List<bool?>(candidates.Count);
        var contained = new List<int>();
        for (int i = 0; i < candidates.Count; i++)
        {
            bool? body = _geometry.ContainsPoint(
                _geometry.GetSolid(candidates[i].Element, candidates[i].Entry.Source, candidates[i].Entry.Transform),
                centre);
            bodies.Add(body);
            if (body == true)
            {
                contained.Add(i);
            }
        }

        // If no body holds the point, because none does or none could be read, every candidate
        // stays in the pool and the footprint scoring alone decides.
        IReadOnlyList<IndexedHost> pool = contained.Count > 0 ? Subset(candidates, contained) : candidates;

        var footprints = new List<HostFootprint>(pool.Count);
        foreach (IndexedHost host in pool)
        {
            footprints.Add(host.Footprint);
        }

        // The pool's footprints are scored against the opening's point. An index below zero means
        // no footprint was chosen, and the opening then falls through to the nearest-face
        // backstop.
        HostChoice choice = HostAttributor.Choose(
            c,
            footprints,
            0,
            OpeningHeight(opening));

        if (choice.Index < 0)
        {
            Report(opening, candidates, bodies, c, "nothing holds its centre");
            return null;
        }

        IndexedHost chosen = pool[choice.Index];
        Report(opening, candidates, bodies, c, Describe(chosen));

        if (choice.Quality == HostAttributionQuality.Ambiguous)
        {
            _logger.Info(
                $"Opening {opening.OpeningMark} lies inside {choice.Containing} hosts and none is decisively the " +
                $"closer fit, so it is attributed FOR REVIEW.");

            // An ambiguous containment pick is recorded as NearestFace rather than GeometricContainment, so
            // it is counted and flagged with the openings that need review.
            return Describe(factory, chosen.Element, chosen.Entry, HostResolutionMethod.NearestFace);
        }

        return Describe(factory, chosen.Element, chosen.Entry, HostResolutionMethod.GeometricContainment);
    }

    /// <summary>
    /// The height the opening stands in — what decides whether a host is something it is in.
    ///
    /// The authored height if there is one, else the diameter, for a cylinder. Else the drawn
    /// box's vertical extent.
    /// </summary>
    private static double? OpeningHeight(BwicOpening opening)
    {
        if (opening.Height.HasValue)
        {
            return opening.Height.Value.Millimetres;
        }

        if (opening.Diameter.HasValue)
        {
            return opening.Diameter.Value.Millimetres;
        }

        if (opening.BoundingBox is null)
        {
            return null;
        }

        // The box height is in the same millimetre units as Height and Diameter. Nothing here
        // checks that a box from an inverted model is not negative.
        return opening.BoundingBox.Value.Max.Z - opening.BoundingBox.Value.Min.Z;
    }

    /// <summary>
    /// Says what the candidates were and how each fitted — so that an attribution can be
    /// investigated from a log rather than guessed at.
    ///
    /// Only when there was a real choice to make: with a single candidate nothing is logged.
    /// </summary>
    private void Report(
        BwicOpening opening,
        IReadOnlyList<IndexedHost> candidates,
        System.Collections.Generic.IReadOnlyList<bool?> bodies,
        Point3 centre,
        string outcome)
    {
        // With fewer than two candidates the outcome speaks for itself, so nothing is logged.
        if (candidates.Count < 2)
        {
            return;
        }

        var log = new StringBuilder();
        log.Append("Opening ").Append(opening.OpeningMark).Append(" against ")
            .Append(candidates.Count).Append(" nearby construction(s):");

        double? height = OpeningHeight(opening);

        for (int i = 0; i < candidates.Count; i++)
        {
            log.Append(' ').Append(Describe(candidates[i])).Append(" - body ");

            log.Append(bodies[i] == true ? "holds the centre" : (bodies[i] == false ? "does NOT hold the centre" : "could not be read"));

            // A NaN score means the point lies outside the footprint and is reported as such, not
            // as a number.
            double score = HostAttributor.DepthOf(centre, candidates[i].Footprint);
            log.Append(", shape scored ").Append(double.IsNaN(score)
                ? "outside it"
                : score.ToString("0.###", Culture));

            if (height is { } h && HostAttributor.CannotSpan(candidates[i].Footprint, h))
            {
                log.Append(", too thin for a ").Append(h.ToString("0.#", Culture))
                    .Append(" mm tall opening to be a hole through it");
            }

            log.Append(';');
        }

        log.Append(" Attributed to ").Append(outcome).Append('.');

        _logger.Info(log.ToString());
    }

    private static IReadOnlyList<IndexedHost> Subset(IReadOnlyList<IndexedHost> candidates, System.Collections.Generic.IReadOnlyList<int> indices)
    {
        var subset = new List<IndexedHost>(indices.Count);
        foreach (int i in indices)
        {
            subset.Add(candidates[i]);
        }

        return subset;
    }

    private static string Describe(IndexedHost host)
        => (host.Element.Category?.Name ?? "?") + ": " + host.Element.Name + " [id " + host.Element.Id + "] in " + host.Entry.Source.DisplayName;

    /// <summary>
    /// The shape a candidate host occupies in plan.
    ///
    /// A straight wall reduces to its axis and width: an axis-aligned wall is already described by
    /// its box, one at 45° is not. Everything else is its bounding box.
    /// </summary>
    private static HostFootprint FootprintOf(Element element, ModelSourceRegistry.Entry entry, Box3 box)
    {
        if (!(element is Wall wall))
        {
            return HostFootprint.FromBox(box);
        }

        try
        {
            // Curved walls, and walls with no location curve, fall back to the box, which can
            // overstate their plan area.
            if (!(element.Location is LocationCurve location) || !(location.Curve is Line line))
            {
                return HostFootprint.FromBox(box);
            }

            Point3 a = GeometryTransforms.ToHostPoint(line.GetEndPoint(0), entry.Transform);
            Point3 b = GeometryTransforms.ToHostPoint(line.GetEndPoint(1), entry.Transform);
            // Wall width comes from Revit in feet and is multiplied by 304.8 to give millimetres,
            // matching the box and axis points. A 0.5 ft wall is 152.4 mm wide.
            return HostFootprint.FromWall(box, a, b, wall.Width * Length.MillimetresPerFoot);
        }
        catch (Exception)
        {
            return HostFootprint.FromBox(box);
        }
    }

    private HostConstruction? ResolveByNearestFace(
        HostConstructionFactory factory,
        SpatialIndex<IndexedHost> hosts,
        BwicOpening opening,
        IntersectionSettings settings)
    {
        // The backstop: reached only when nothing else attributed the opening, so it is sent for
        // review rather than trusted.
        if (opening.BoundingBox is null)
        {
            return null;
        }

        // The configured search tolerance, so the search reaches slightly past a face.
        Length tolerance = Length.FromMillimetres(settings.HostSearchToleranceMillimetres);

        // Overlap is the geometric tie-break: the opening's bounding box is what it occupies,
        // and the construction it passes through is the one the two boxes overlap most.
        Box3 drawn = opening.BoundingBox.Value;
        Element? bestElement = null;
        // This is only read when bestElement was set, and the two are always assigned together.
        ModelSourceRegistry.Entry bestEntry = default!;
        double bestOverlap = 0;

        foreach (IndexedHost host in hosts.Query(drawn, tolerance))
        {
            double overlap = OverlapVolume(host.BoundingBox, drawn);
            // The comparison is strictly greater than, starting from zero. Hosts that merely touch
            // are ignored, and on equal overlap the first host queried is kept.
            if (overlap > bestOverlap)
            {
                bestOverlap = overlap;
                bestElement = host.Element;
                bestEntry = host.Entry;
            }
        }

        if (bestElement is null)
        {
            return null;
        }

        return Describe(factory, bestElement, bestEntry, HostResolutionMethod.NearestFace);
    }

    private static double OverlapVolume(Box3 a, Box3 b)
    {
        // Each axis's overlap is clamped at zero, so boxes that are apart on any axis give a
        // volume of zero. Boxes sharing only an edge or face also give zero.
        double dx = Math.Max(0, Math.Min(a.Max.X, b.Max.X) - Math.Max(a.Min.X, b.Min.X));
        double dy = Math.Max(0, Math.Min(a.Max.Y, b.Max.Y) - Math.Max(a.Min.Y, b.Min.Y));
        double dz = Math.Max(0, Math.Min(a.Max.Z, b.Max.Z) - Math.Max(a.Min.Z, b.Min.Z));
        return dx * dy * dz;
    }

    private HostConstruction Describe(
        HostConstructionFactory factory,
        Element element,
        ModelSourceRegistry.Entry entry,
        HostResolutionMethod method)
    {
        // The reader records which method found the host, and the factory applies the parameter
        // mappings supplied for this call.
        HostElementFacts facts = _reader.Read(element, entry, method);
        return factory.Create(facts);
    }

    /// <summary>A host together with where it sits in host coordinates and its footprint.</summary>
    private readonly struct IndexedHost
    {
        public IndexedHost(Element element, ModelSourceRegistry.Entry entry, Box3 boundingBox, HostFootprint footprint)
        {
            Element = element;
            Entry = entry;
            BoundingBox = boundingBox;
            Footprint = footprint;
        }

        public Element Element { get; }

        public ModelSourceRegistry.Entry Entry { get; }

        public Box3 BoundingBox { get; }

        public HostFootprint Footprint { get; }
    }
}
