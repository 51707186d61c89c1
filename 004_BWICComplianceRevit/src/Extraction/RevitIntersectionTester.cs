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
using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// Measures each service against its opening from their solids: how much of the service the
/// opening holds, whether it runs right through the host's depth, how much of it lies in the host
/// outside the opening, where it sits in the opening's face and how far it stands from each edge.
/// Where a solid cannot be had, the two bounding boxes say only whether the pair could meet.
/// </summary>
internal sealed class RevitIntersectionTester : IIntersectionTester
{
    private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

    private readonly IRevitTaskRunner _taskRunner;
    private readonly IRevitVersionAdapter _versionAdapter;
    private readonly ModelSourceRegistry _registry;
    private readonly GeometryService _geometry;
    private readonly IAppLogger _logger;

    public RevitIntersectionTester(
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
        _logger = (logger ?? throw new ArgumentNullException(nameof(logger))).ForScope(nameof(RevitIntersectionTester));
    }

    public Task<IReadOnlyList<IntersectionResult>> TestAsync(
        IReadOnlyList<IntersectionRequest> requests,
        IntersectionSettings settings,
        IProgressReporter progress,
        CancellationToken cancellationToken = default)
    {
        if (requests is null) throw new ArgumentNullException(nameof(requests));
        if (settings is null) throw new ArgumentNullException(nameof(settings));

        var reporter = progress ?? NullProgressReporter.Instance;
        return _taskRunner.RunAsync(context => Test(context, requests, settings, reporter, cancellationToken), cancellationToken);
    }

    private IReadOnlyList<IntersectionResult> Test(
        IRevitContext context,
        IReadOnlyList<IntersectionRequest> requests,
        IntersectionSettings settings,
        IProgressReporter progress,
        CancellationToken cancellationToken)
    {
        _ = ((Interop.RevitContext)context).Document ?? throw new InvalidOperationException("No document is open.");

        // One result per request, in request order: the scan splits them back by position.
        var results = new List<IntersectionResult>(requests.Count);
        var frames = new Dictionary<ElementRef, OpeningFrame>();
        var tally = new Dictionary<IntersectionOutcome, int>();
        foreach (IntersectionRequest request in requests)
        {
            cancellationToken.ThrowIfCancellationRequested();
            IntersectionResult result;
            try
            {
                result = Test(request, settings, frames);
            }
            catch (Exception exception) when (exception is ApplicationException or InvalidOperationException or ArgumentException)
            {
                // A failure is reported against its own pair and never read as "no intersection".
                result = new IntersectionResult(IntersectionOutcome.GeometryFailed, null, Trilean.Indeterminate, null,
                    "Measuring " + Name(request.Candidate) + " against opening " + request.Opening.OpeningMark + " failed: " + exception.Message);
            }
            results.Add(result);
            tally[result.Outcome] = tally.TryGetValue(result.Outcome, out var count) ? count + 1 : 1;
            progress.Advance(1, request.Opening.OpeningMark);
        }

        _logger.Info(
            $"Tested {requests.Count} pair(s): {Count(tally, IntersectionOutcome.ConfirmedThrough)} through, " +
            $"{Count(tally, IntersectionOutcome.ConfirmedPartial)} partly in, {Count(tally, IntersectionOutcome.NoIntersection)} not in their opening, " +
            $"{Count(tally, IntersectionOutcome.BoundingBoxOnly)} by bounding box only, {Count(tally, IntersectionOutcome.GeometryFailed)} failed. " +
            $"Solids read {_geometry.Extractions}, from cache {_geometry.CacheHits}, not found {_geometry.ExtractionFailures}.");
        var rebuilt = _geometry.RebuildSummary();
        if (rebuilt.Length > 0)
        {
            _logger.Info(rebuilt);
        }
        return results;
    }

    private IntersectionResult Test(IntersectionRequest request, IntersectionSettings settings, Dictionary<ElementRef, OpeningFrame> frames)
    {
        BwicOpening opening = request.Opening;
        MepCandidate service = request.Candidate;
        if (opening.BoundingBox is null)
        {
            return new IntersectionResult(IntersectionOutcome.GeometryFailed, null, Trilean.Indeterminate, null,
                "The opening has no bounding box, so no service could be tested against it.");
        }

        // The boxes hold the solids, so boxes that share less than the threshold settle the pair
        // without reading a solid.
        Box3 openingBox = opening.BoundingBox.Value;
        double boxOverlap = OverlapVolume(openingBox, service.BoundingBox);
        if (boxOverlap < settings.MinimumIntersectionVolumeCubicMillimetres)
        {
            return new IntersectionResult(IntersectionOutcome.NoIntersection, null, Trilean.Indeterminate, null,
                "The bounding boxes of the service and the opening share less than the minimum intersection volume, so their solids were not compared.");
        }
        if (!settings.UseSolidGeometry)
        {
            return BoxesOnly(boxOverlap, "Solid geometry is switched off in the intersection settings, so only the bounding boxes were compared.");
        }

        if (!TryFind(opening.Ref, out var openingElement, out var openingEntry, out var missing)
            || !TryFind(service.Ref, out var serviceElement, out var serviceEntry, out missing))
        {
            return BoxesOnly(boxOverlap, missing);
        }
        Solid? openingSolid = _geometry.GetSolid(openingElement, openingEntry.Source, openingEntry.Transform);
        Solid? serviceSolid = _geometry.GetSolid(serviceElement, serviceEntry.Source, serviceEntry.Transform);
        if (openingSolid is null || serviceSolid is null)
        {
            return BoxesOnly(boxOverlap, (openingSolid is null ? "The opening" : Name(service)) + " has no solid geometry, so only the bounding boxes were compared.");
        }

        double? shared = _geometry.IntersectVolumeCubicMillimetres(serviceSolid, openingSolid, out var diagnostic);
        if (shared is null)
        {
            return BoxesOnly(boxOverlap, diagnostic);
        }
        if (shared.Value < settings.MinimumIntersectionVolumeCubicMillimetres)
        {
            // Touching or grazing: the solids were measured and the service is not in the opening.
            return new IntersectionResult(IntersectionOutcome.NoIntersection, shared, Trilean.Indeterminate, null, null);
        }

        // The host, when it is found, sets the frame: a wall's run or a slab's plan.
        Element? hostElement = null;
        ModelSourceRegistry.Entry hostEntry = default;
        string? hostNote = null;
        if (request.Host is not null && !TryFind(request.Host.Ref, out hostElement, out hostEntry, out hostNote))
        {
            hostElement = null;
        }
        if (!frames.TryGetValue(opening.Ref, out var frame))
        {
            frame = OpeningFrame.Of(openingBox, hostElement, hostElement is null ? null : hostEntry.Transform);
            frames[opening.Ref] = frame;
        }

        OpeningFrame.Span? openingSpan = frame.Measure(openingSolid);
        Solid? common = _geometry.Intersect(serviceSolid, openingSolid, out diagnostic);
        OpeningFrame.Span? commonSpan = frame.Measure(common);
        if (openingSpan is null || commonSpan is null)
        {
            return BoxesOnly(boxOverlap, diagnostic ?? "The shared part of the service and the opening could not be located.");
        }
        OpeningFrame.Span hole = openingSpan.Value;

        // Right through: the part in the opening spans the opening's depth, less the tolerance.
        Trilean through = commonSpan.Value.Depth >= hole.Depth - settings.ThroughHostToleranceMillimetres ? Trilean.True : Trilean.False;
        IntersectionOutcome outcome = through == Trilean.True ? IntersectionOutcome.ConfirmedThrough : IntersectionOutcome.ConfirmedPartial;

        // The service over the opening's depth: what it presents to the opening's face, and the
        // part of it that lies in the host beside the opening.
        Solid? section = Section(frame, serviceSolid, hole, out diagnostic);
        OpeningFrame.Span? sectionSpan = frame.Measure(section);
        if (section is null || sectionSpan is null)
        {
            return new IntersectionResult(outcome, shared, through, null,
                diagnostic ?? "The service could not be cut at the opening's depth, so where it sits in the opening was not measured.");
        }

        double? outside = Outside(section, openingSolid, hostElement, hostEntry, out var outsideNote);
        Trilean within = outside is null
            ? Trilean.Indeterminate
            : outside.Value <= settings.OutsideOpeningVolumeCubicMillimetres ? Trilean.True : Trilean.False;

        PlanarExtent extent = Silhouette(service, sectionSpan.Value);
        ClearanceProfile clearance = Clearance(opening, hole, extent, frame, out Length nearest);

        return new IntersectionResult(
            outcome,
            shared,
            through,
            nearest,
            Join(hostNote, outsideNote),
            within,
            outside,
            clearance,
            extent,
            Insulation(service, frame, hole, settings));
    }

    /// <summary>The outcome when only the boxes could be compared: they overlap, and that is all that is known.</summary>
    private static IntersectionResult BoxesOnly(double boxOverlap, string? why)
    {
        return new IntersectionResult(IntersectionOutcome.BoundingBoxOnly, null, Trilean.Indeterminate, null,
            (why ?? "The solids could not be compared.") + " The bounding boxes share " +
            (boxOverlap / 1000d).ToString("0.#", Culture) + " cm3, which is all that is known.");
    }

    /// <summary>The element a reference names, in the model it came from.</summary>
    private bool TryFind(ElementRef reference, out Element element, out ModelSourceRegistry.Entry entry, out string? missing)
    {
        element = null!;
        missing = null;
        if (!_registry.TryGet(reference.Source, out entry))
        {
            missing = "The model " + reference.Source.DisplayName + " is no longer among those the scan read, so element " + reference + " could not be measured.";
            return false;
        }
        var found = entry.Document.GetElement(reference.UniqueId);
        if (found is null || !found.IsValidObject)
        {
            missing = "Element " + reference + " is no longer in " + reference.Source.DisplayName + ", so it could not be measured.";
            return false;
        }
        element = found;
        return true;
    }

    /// <summary>
    /// The part of a body between the two faces of the opening, across its whole width: a box
    /// around the body's own extent in the opening's face, over the opening's depth.
    /// </summary>
    private Solid? Section(OpeningFrame frame, Solid body, OpeningFrame.Span hole, out string? diagnostic)
    {
        diagnostic = null;
        OpeningFrame.Span? reach = frame.Measure(body);
        if (reach is null || hole.Depth <= 0d)
        {
            diagnostic = "The opening has no depth, so the service could not be cut at it.";
            return null;
        }
        // One millimetre more all round keeps the body's own faces inside the cutting box.
        double a0 = reach.Value.AcrossMin - 1d, a1 = reach.Value.AcrossMax + 1d;
        double u0 = reach.Value.UpMin - 1d, u1 = reach.Value.UpMax + 1d;
        Solid? slab;
        try
        {
            var p = frame.ToRevit(a0, u0, hole.ThroughMin);
            var q = frame.ToRevit(a1, u0, hole.ThroughMin);
            var r = frame.ToRevit(a1, u1, hole.ThroughMin);
            var s = frame.ToRevit(a0, u1, hole.ThroughMin);
            var loop = CurveLoop.Create(new List<Curve>
            {
                Line.CreateBound(p, q), Line.CreateBound(q, r), Line.CreateBound(r, s), Line.CreateBound(s, p),
            });
            slab = GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, frame.Through, _versionAdapter.MillimetresToLength(hole.Depth));
        }
        catch (Exception exception) when (exception is ApplicationException or InvalidOperationException or ArgumentException)
        {
            diagnostic = "Revit could not build the opening's depth to cut the service at: " + exception.Message;
            return null;
        }
        return _geometry.Intersect(body, slab, out diagnostic);
    }

    /// <summary>
    /// How much of the service, over the opening's depth, lies in the host but not in the opening.
    /// Without the host's body, the whole of the service over that depth outside the opening counts.
    /// </summary>
    private double? Outside(Solid section, Solid openingSolid, Element? hostElement, ModelSourceRegistry.Entry hostEntry, out string? note)
    {
        note = null;
        Solid within = section;
        if (hostElement is not null)
        {
            Solid? hostSolid = _geometry.GetSolid(hostElement, hostEntry.Source, hostEntry.Transform);
            Solid? inHost = hostSolid is null ? null : _geometry.Intersect(section, hostSolid, out note);
            if (inHost is not null)
            {
                within = inHost;
            }
            else
            {
                note ??= "The host has no solid geometry, so all of the service at the opening's depth was counted, not only the part in the host.";
            }
        }
        double? outside = _geometry.DifferenceVolumeCubicMillimetres(within, openingSolid, out var diagnostic);
        if (outside is null)
        {
            note = Join(note, diagnostic);
        }
        return outside;
    }

    /// <summary>
    /// The service's silhouette in the opening's face. A round service is its centre line grown by
    /// its radius; anything else is the rectangle it covers.
    /// </summary>
    private static PlanarExtent Silhouette(MepCandidate service, OpeningFrame.Span section)
    {
        if (service.FormFactor == ServiceFormFactor.Circular && service.OuterDiameter is Length diameter && diameter.Millimetres > 0d)
        {
            double radius = diameter.Millimetres / 2d;
            // A round service square to the face covers its diameter, so its core is a point; one
            // at a slant covers more along the slant, and its core stretches that way.
            double a0 = Math.Min(section.AcrossMin + radius, section.AcrossCentre);
            double a1 = Math.Max(section.AcrossMax - radius, section.AcrossCentre);
            double u0 = Math.Min(section.UpMin + radius, section.UpCentre);
            double u1 = Math.Max(section.UpMax - radius, section.UpCentre);
            return new PlanarExtent(a0, u0, a1, u1, radius);
        }
        return new PlanarExtent(section.AcrossMin, section.UpMin, section.AcrossMax, section.UpMax);
    }

    /// <summary>
    /// The clear distance from the silhouette to each edge of the opening, along the frame's axes,
    /// and the nearest clear distance in any direction.
    /// </summary>
    private static ClearanceProfile Clearance(BwicOpening opening, OpeningFrame.Span hole, PlanarExtent extent, OpeningFrame frame, out Length nearest)
    {
        double left = extent.CoreMinX - extent.Radius - hole.AcrossMin;
        double right = hole.AcrossMax - extent.CoreMaxX - extent.Radius;
        double bottom = extent.CoreMinY - extent.Radius - hole.UpMin;
        double top = hole.UpMax - extent.CoreMaxY - extent.Radius;
        double closest = Math.Min(Math.Min(left, right), Math.Min(bottom, top));
        string edge = "the opening's rectangular edges";

        if (opening.Shape == OpeningShape.Circular)
        {
            // A round hole's edge is a circle about the middle of its face.
            double r = opening.Diameter is Length d && d.Millimetres > 0d ? d.Millimetres / 2d : Math.Min(hole.Width, hole.Height) / 2d;
            double ca = hole.AcrossCentre, cu = hole.UpCentre;
            double sa = (extent.CoreMinX + extent.CoreMaxX) / 2d, su = (extent.CoreMinY + extent.CoreMaxY) / 2d;
            double halfAcross = Chord(r, su - cu), halfUp = Chord(r, sa - ca);
            left = extent.CoreMinX - extent.Radius - (ca - halfAcross);
            right = ca + halfAcross - extent.CoreMaxX - extent.Radius;
            bottom = extent.CoreMinY - extent.Radius - (cu - halfUp);
            top = cu + halfUp - extent.CoreMaxY - extent.Radius;
            // The nearest approach to a circle is from the core's farthest point, less the radius.
            double far = 0d;
            foreach (var (x, y) in new[] { (extent.CoreMinX, extent.CoreMinY), (extent.CoreMaxX, extent.CoreMinY), (extent.CoreMinX, extent.CoreMaxY), (extent.CoreMaxX, extent.CoreMaxY) })
            {
                far = Math.Max(far, Math.Sqrt((x - ca) * (x - ca) + (y - cu) * (y - cu)));
            }
            closest = r - far - extent.Radius;
            edge = "the opening's circular edge of " + (2d * r).ToString("0.#", Culture) + " mm";
        }

        nearest = Length.FromMillimetres(closest);
        return new ClearanceProfile(
            Length.FromMillimetres(left),
            Length.FromMillimetres(right),
            Length.FromMillimetres(bottom),
            Length.FromMillimetres(top),
            ValueProvenance.MeasuredFromGeometry(
                "clearance to opening edge",
                "Measured from the solids of the service and the opening to " + edge + ", in the opening's own frame (" +
                frame.Basis + "), over the bare service."));
    }

    /// <summary>Half the chord of a circle of radius <paramref name="r"/> at <paramref name="offset"/> from its centre; zero beyond it.</summary>
    private static double Chord(double r, double offset)
    {
        double square = r * r - offset * offset;
        return square > 0d ? Math.Sqrt(square) : 0d;
    }

    /// <summary>
    /// Whether the service's insulation element runs over the opening's whole depth. Unknown where
    /// the service has no insulation element of its own or its body cannot be read.
    /// </summary>
    private Trilean Insulation(MepCandidate service, OpeningFrame frame, OpeningFrame.Span hole, IntersectionSettings settings)
    {
        // A service the model states is bare comes back with itself as its "insulation" record.
        if (service.Insulation?.Kind == InsulationKind.None
            || service.InsulationElement is null
            || service.InsulationElement.Equals(service.Ref)
            || !TryFind(service.InsulationElement, out var element, out var entry, out _))
        {
            return Trilean.Indeterminate;
        }
        Solid? body = _geometry.GetSolid(element, entry.Source, entry.Transform);
        if (body is null)
        {
            return Trilean.Indeterminate;
        }
        Solid? section = Section(frame, body, hole, out _);
        if (section is null)
        {
            return Trilean.Indeterminate;
        }
        OpeningFrame.Span? span = frame.Measure(section);
        return span is not null && section.Volume > 0d && span.Value.Depth >= hole.Depth - settings.ThroughHostToleranceMillimetres
            ? Trilean.True
            : Trilean.False;
    }

    private static double OverlapVolume(Box3 a, Box3 b)
    {
        // Boxes apart on any axis, or only touching, share no volume.
        double dx = Math.Max(0d, Math.Min(a.Max.X, b.Max.X) - Math.Max(a.Min.X, b.Min.X));
        double dy = Math.Max(0d, Math.Min(a.Max.Y, b.Max.Y) - Math.Max(a.Min.Y, b.Min.Y));
        double dz = Math.Max(0d, Math.Min(a.Max.Z, b.Max.Z) - Math.Max(a.Min.Z, b.Min.Z));
        return dx * dy * dz;
    }

    private static string Name(MepCandidate service)
    {
        var name = service.CategoryName.Length > 0 ? service.CategoryName : "a service";
        return name + " " + service.Ref.Id.ToString(Culture) + (service.Ref.IsFromLink ? " in " + service.Ref.Source.DisplayName : string.Empty);
    }

    private static string? Join(string? first, string? second)
    {
        if (string.IsNullOrWhiteSpace(first)) return second;
        if (string.IsNullOrWhiteSpace(second)) return first;
        return first + " " + second;
    }

    private static int Count(Dictionary<IntersectionOutcome, int> tally, IntersectionOutcome outcome)
        => tally.TryGetValue(outcome, out var count) ? count : 0;
}
