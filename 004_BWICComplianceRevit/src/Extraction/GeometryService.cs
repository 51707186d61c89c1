using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Autodesk.Revit.DB;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Platform;
using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;

namespace BWICCompliance.Revit.Extraction;

/// <summary>Reads, caches and transforms solid geometry.</summary>
internal sealed partial class GeometryService
{
    private readonly Options _options;
    private readonly Options _fineOptions;
    private readonly IAppLogger _logger;
    private readonly Dictionary<string, Solid?> _solidCache;
    private readonly Dictionary<string, IReadOnlyList<Solid>> _shellCache;
    private int _extractions;
    private int _cacheHits;
    private int _extractionFailures;

    // Rebuilt bodies by category, and the reasons a rebuild was refused, counted for the summary.
    private readonly Dictionary<string, int[]> _rebuilt = new(StringComparer.Ordinal);
    private readonly Dictionary<string, int> _refusals = new(StringComparer.Ordinal);

    // Bodies Revit drew as a shell that were closed from their own faces.
    private int _sealed;

    /// <summary>
    /// One cubic foot is 304.8 mm cubed, so 28,316,846.592 mm3. Revit volumes are in cubic feet, so
    /// a 0.001 ft3 overlap reads as about 28,317 mm3.
    /// </summary>
    private const double CubicMillimetresPerCubicFoot = 2.8316846592000004e+07;

    private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

    public GeometryService(IAppLogger logger)
    {
        // The logger is scoped once here, so every line this service writes carries the same
        // scope.
        _logger = logger?.ForScope("GeometryService") ?? throw new ArgumentNullException(nameof(logger));
        _solidCache = new Dictionary<string, Solid?>(StringComparer.Ordinal);
        _shellCache = new Dictionary<string, IReadOnlyList<Solid>>(StringComparer.Ordinal);
        // ComputeReferences stays false: solid extraction never asks for references.
        _options = new Options { ComputeReferences = false, IncludeNonVisibleObjects = false, DetailLevel = ViewDetailLevel.Medium };
        // The fallback pass also reads hidden objects at Fine detail, because some bodies only
        // appear there.
        _fineOptions = new Options { ComputeReferences = false, IncludeNonVisibleObjects = true, DetailLevel = ViewDetailLevel.Fine };
    }

    public int Extractions => _extractions;
    public int CacheHits => _cacheHits;
    public int ExtractionFailures => _extractionFailures;

    /// <summary>The element's body, expressed in THIS model's coordinates and cached.</summary>
    public Solid? GetSolid(Element element, ModelSource source, Transform? linkTransform)
    {
        if (element is null || !element.IsValidObject)
        {
            return null;
        }

        var src = source ?? ModelSource.Host;
        // The key joins the model's key to the element's UniqueId, so the same element read from
        // two models is cached twice, once per model's coordinates.
        var key = src.Key + "|" + element.UniqueId;
        // A cached null also counts as a hit, so an element that failed is not read again until
        // Clear.
        if (_solidCache.TryGetValue(key, out var cached))
        {
            _cacheHits++;
            return cached;
        }

        // The shells are cached on every call, even when no body was found, so GetShells never has
        // to read the element again.
        var solid = ExtractSolid(element, out var survey, out var shells);
        // The shells an element was drawn as are kept, in this model's coordinates, beside its body.
        _shellCache[key] = GeometryTransforms.ToHostSolids(shells, linkTransform);

        // ExtractSolid has already searched Medium and Fine detail, every geometry instance and symbol, so a null here has exhausted all of them.
        var extracted = solid is not null;
        if (solid is not null)
        {
            // The body is moved into this model's coordinates before it is cached. Cached solids
            // are therefore already in host coordinates and must not be transformed again.
            solid = GeometryTransforms.ToHostSolid(solid, linkTransform);
        }

        // The result is cached even when it is null, so each element's failure is logged and
        // counted only once per run.
        _solidCache[key] = solid;
        _extractions++;
        if (solid is null)
        {
            _extractionFailures++;
            _logger.Info(extracted
                ? "No geometry for " + Describe(element, source) + ": its solid could not be moved into this model's coordinates, so nothing about it was measured."
                : "No geometry for " + Describe(element, source) + ": Revit returned no solid for it at either detail level, so whether a service is inside its opening, and how far apart the services are, could not be established. What was there: " + survey + ".");
        }
        return solid;
    }

    /// <summary>The overlap of two solids in cubic millimetres, plus a reason when Revit refuses.</summary>
    public double? IntersectVolumeCubicMillimetres(Solid a, Solid b, out string? diagnostic)
    {
        diagnostic = null;
        if (a is null || b is null)
        {
            diagnostic = "One of the elements has no solid geometry.";
            return null;
        }

        try
        {
            var common = BooleanOperationsUtils.ExecuteBooleanOperation(a, b, BooleanOperationsType.Intersect);
            // The intersection is converted from cubic feet to cubic millimetres. Touching solids
            // can give 0 here rather than null.
            return common is null ? 0d : common.Volume * CubicMillimetresPerCubicFoot;
        }
        catch (ApplicationException exception)
        {
            diagnostic = "Revit could not intersect the solids: " + exception.Message;
            return null;
        }
        catch (InvalidOperationException exception)
        {
            diagnostic = "Revit could not intersect the solids: " + exception.Message;
            return null;
        }
    }

    /// <summary>The volume left of one solid once another is cut out of it, in cubic millimetres, plus a reason when Revit refuses.</summary>
    public double? DifferenceVolumeCubicMillimetres(Solid a, Solid b, out string? diagnostic)
    {
        diagnostic = null;
        if (a is null || b is null)
        {
            diagnostic = "One of the elements has no solid geometry.";
            return null;
        }

        try
        {
            var left = BooleanOperationsUtils.ExecuteBooleanOperation(a, b, BooleanOperationsType.Difference);
            // A return of 0 means b covers all of a. A return equal to a's volume means they do
            // not meet.
            return left is null ? 0d : left.Volume * CubicMillimetresPerCubicFoot;
        }
        catch (ApplicationException exception)
        {
            diagnostic = "Revit could not subtract the solids: " + exception.Message;
            return null;
        }
        catch (InvalidOperationException exception)
        {
            diagnostic = "Revit could not subtract the solids: " + exception.Message;
            return null;
        }
    }

    /// <summary>The side of the probe cube, 6 mm, in this model's feet.</summary>
    private const double ProbeFeet = 0.01968503937007874;

    /// <summary>Whether the point lies inside the solid: a cube stood at the point and intersected.</summary>
    public bool? ContainsPoint(Solid body, XYZ point)
    {
        if (body is null || point is null)
        {
            return null;
        }

        try
        {
            // A point has no volume, so a small cube stands in for it. Any overlap of the cube
            // with the body counts as inside, which means a point up to half the side, 3 mm,
            // outside a face can still read as inside.
            var probe = Cube(point, ProbeFeet);
            if (probe is null)
            {
                return null;
            }
            var inside = BooleanOperationsUtils.ExecuteBooleanOperation(probe, body, BooleanOperationsType.Intersect);
            // A null result means no overlap and is reported as false, not unknown. Only a refusal
            // or a cube that could not be built gives null.
            return inside is not null && inside.Volume > 0d;
        }
        catch (ApplicationException)
        {
            return null;
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>A cube of side <paramref name="side"/> about the given point, as a Revit solid, or null where Revit will not build one.</summary>
    private static Solid? Cube(XYZ centre, double side)
    {
        // The square is built on the cube's bottom face at centre.Z minus half and extruded up by
        // the full side, so the cube is centred on the point in all three axes.
        var half = side / 2d;
        var a = new XYZ(centre.X - half, centre.Y - half, centre.Z - half);
        var b = new XYZ(centre.X + half, centre.Y - half, centre.Z - half);
        var c = new XYZ(centre.X + half, centre.Y + half, centre.Z - half);
        var d = new XYZ(centre.X - half, centre.Y + half, centre.Z - half);
        var loop = CurveLoop.Create(new List<Curve>
        {
            Line.CreateBound(a, b), Line.CreateBound(b, c), Line.CreateBound(c, d), Line.CreateBound(d, a),
        });
        // The extrusion is along +Z, so the loop's order, a to b to c to d, must keep that
        // direction as the outward side.
        return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, side);
    }

    public Solid? Intersect(Solid a, Solid b, out string? diagnostic)
    {
        diagnostic = null;
        if (a is null || b is null)
        {
            diagnostic = "One of the elements has no solid geometry.";
            return null;
        }

        try
        {
            return BooleanOperationsUtils.ExecuteBooleanOperation(a, b, BooleanOperationsType.Intersect);
        }
        catch (ApplicationException exception)
        {
            diagnostic = "Revit could not intersect the solids: " + exception.Message;
            return null;
        }
        catch (InvalidOperationException exception)
        {
            diagnostic = "Revit could not intersect the solids: " + exception.Message;
            return null;
        }
    }

    /// <summary>Drops the cache; the options are stateless.</summary>
    public void Clear()
    {
        _solidCache.Clear();
        _shellCache.Clear();
        // The sealed count is reset with the rebuild tally, so RebuildSummary only covers bodies
        // read since this call.
        _rebuilt.Clear();
        _refusals.Clear();
        _sealed = 0;
        _extractions = 0;
        _cacheHits = 0;
        _extractionFailures = 0;
    }

    // Tries Medium detail first, then Fine detail with hidden objects, then builds a body from the shells that were drawn.
    private Solid? ExtractSolid(Element element, out string survey, out IReadOnlyList<Solid> shells)
    {
        var search = new SolidSearch();
        // The same search is passed to both passes, so its counts and notes build up across
        // Medium and Fine; shells drawn again at Fine replace the Medium ones. Largest can also
        // return a body found in an earlier pass.
        var body = ExtractSolid(element, _options, search);
        if (body is not null)
        {
            survey = string.Empty;
            shells = search.Shells;
            return body;
        }

        var mediumShells = search.Shells.Count;
        body = ExtractSolid(element, _fineOptions, search);
        if (search.Shells.Count > mediumShells)
        {
            search.DropShells(mediumShells);
        }
        if (body is not null)
        {
            survey = string.Empty;
            shells = search.Shells;
            return body;
        }

        // A body that came back only as shells is first rebuilt as a fabrication part's outer envelope.
        var fromFaces = FabricationPartReader.BuildOuterEnvelope(element, _logger, search.Shells, out var faceRefusal);
        if (fromFaces is null)
        {
            // Otherwise the shells' faces are closed into a body; closing can still be refused.
            fromFaces = ShellSolidBuilder.Close(search.Shells, _logger, out var closeRefusal);
            if (fromFaces is not null)
            {
                // This counts only bodies sealed from their faces, not envelopes, for the opening
                // of the summary.
                _sealed++;
                _logger.Info("The body of " + Describe(element, null) + " was closed from its own faces: Revit drew it as a shell - faces with nothing enclosed - and the surface it drew is the part's real outer surface, so the same surface sealed is the same measurement. It encloses " + (fromFaces.Volume * CubicMillimetresPerCubicFoot / 1000d).ToString("0", Culture) + " cm3.");
            }
            else if (faceRefusal is not null && closeRefusal is not null)
            {
                // Both routes were refused: keep both reasons.
                faceRefusal = faceRefusal + "; and " + closeRefusal;
            }
        }
        // The tally is recorded for every element that reached the rebuild step, whether or not it
        // succeeded, with the reason it was refused where there was one.
        Tally(element, fromFaces is not null, faceRefusal);

        // The survey is only built when nothing was found, because it is only printed in the
        // failure message.
        survey = fromFaces is null ? search.Describe() : string.Empty;
        shells = search.Shells;
        return fromFaces;
    }

    /// <summary>The shells an element's body was drawn as, in THIS model's coordinates: not a measurement, but what is reported beside one.</summary>
    public IReadOnlyList<Solid> GetShells(Element element, ModelSource source, Transform? linkTransform)
    {
        if (element is null || !element.IsValidObject)
        {
            return GeometryTransforms.EmptySolids;
        }

        var src = source ?? ModelSource.Host;
        var key = src.Key + "|" + element.UniqueId;
        // When shells are not cached yet, GetSolid fills the cache as a side effect. Its returned
        // body is not needed here.
        if (!_shellCache.ContainsKey(key))
        {
            GetSolid(element, src, linkTransform);
        }
        return _shellCache.TryGetValue(key, out var shells) && shells is not null ? shells : GeometryTransforms.EmptySolids;
    }

    /// <summary>Reads the element's geometry with the given options and returns the largest solid found so far, noting any failure.</summary>
    private Solid? ExtractSolid(Element element, Options options, SolidSearch search)
    {
        try
        {
            var geometry = element.get_Geometry(options);
            if (geometry is null)
            {
                search.Note("Revit returned no geometry element at all");
                return null;
            }
            Collect(geometry, search, null, 0);
            // This returns the largest solid held by the shared search so far, not just one found
            // with these options.
            return search.Largest;
        }
        catch (ApplicationException exception)
        {
            search.Note(exception.GetType().Name + ": " + exception.Message);
            _logger.Info("Reading the geometry of " + element.UniqueId + " failed: " + exception.Message);
            return null;
        }
        catch (InvalidOperationException exception)
        {
            search.Note(exception.GetType().Name + ": " + exception.Message);
            _logger.Info("Reading the geometry of " + element.UniqueId + " failed: " + exception.Message);
            return null;
        }
    }

    /// <summary>What was rebuilt during the run, for the completion line: by category, how often, and why the rest were not.</summary>
    public string RebuildSummary()
    {
        // Without any rebuild tally there is nothing to report, even if bodies were sealed.
        if (_rebuilt.Count == 0)
        {
            return string.Empty;
        }
        var sb = new StringBuilder("Bodies Revit drew as shells, by category: ");
        if (_sealed > 0)
        {
            // The sealed count is placed before the category heading, so it reads as a preamble.
            sb.Insert(0, _sealed.ToString(Culture) + " body/ies were closed from their own faces and measured; the rest were rebuilt from the size the model states or not at all. ");
        }
        var first = true;
        foreach (var pair in _rebuilt)
        {
            if (!first)
            {
                sb.Append("; ");
            }
            first = false;
            sb.Append(pair.Key).Append(' ').Append(pair.Value[0].ToString(Culture)).Append(" rebuilt");
            if (pair.Value[1] > 0)
            {
                sb.Append(", ").Append(pair.Value[1].ToString(Culture)).Append(" NOT rebuilt");
            }
        }
        sb.Append('.');
        if (_refusals.Count > 0)
        {
            var reasons = new List<KeyValuePair<string, int>>(_refusals);
            // The refusal reasons are ordered from most to least frequent. Reasons with equal
            // counts keep no guaranteed order.
            reasons.Sort((left, right) => right.Value.CompareTo(left.Value));
            sb.Append(" Not rebuilt because: ");
            var firstReason = true;
            foreach (var reason in reasons)
            {
                if (!firstReason)
                {
                    sb.Append("; ");
                }
                firstReason = false;
                sb.Append(reason.Value.ToString(Culture)).Append(" - ").Append(reason.Key);
            }
            sb.Append('.');
        }
        return sb.ToString();
    }

    /// <summary>Which element a line is about: its category, name, id and model.</summary>
    private static string Describe(Element element, ModelSource? source)
    {
        var category = element.Category?.Name ?? "no category";
        var name = element.Name ?? string.Empty;
        // This always names a model, and falls back to the host when none is given.
        return category + ": " + (name.Length > 0 ? name : "unnamed") + " [" + element.Id + "] in " + (source ?? ModelSource.Host).DisplayName;
    }

    /// <summary>Walks a geometry element, descending into nested instances and, where they yield no solid, into their symbol geometry with the instance transform.</summary>
    private static void Collect(GeometryElement geometry, SolidSearch search, Transform? pending, int depth)
    {
        // The descent stops below four levels of nested instances, so deeper geometry is never
        // searched.
        if (depth > 4)
        {
            return;
        }
        foreach (var item in geometry)
        {
            search.Saw(item);
            if (item is Solid solid)
            {
                search.Offer(solid, pending);
                continue;
            }
            if (item is not GeometryInstance instance)
            {
                continue;
            }
            // Instance geometry is already in the model's frame; symbol geometry is in the family's frame and carries the instance transform.
            var surveyedBefore = search.Solids;
            var anInstance = instance.GetInstanceGeometry();
            if (anInstance is not null)
            {
                Collect(anInstance, search, pending, depth + 1);
            }
            // The symbol geometry is read only when the instance geometry gave no solid. Reading
            // both would count the same body twice.
            if (search.Solids <= surveyedBefore)
            {
                var symbol = instance.GetSymbolGeometry();
                if (symbol is not null)
                {
                    // The pending transform is replaced with this instance's transform, not
                    // combined with it.
                    Collect(symbol, search, instance.Transform, depth + 1);
                }
            }
        }
    }

    /// <summary>What one element's geometry contained, so that a report which found no body can say why.</summary>
    private sealed class SolidSearch
    {
        private double _largestVolume;

        /// <summary>The largest world-space solid found.</summary>
        public Solid? Largest { get; private set; }
        public int Solids { get; private set; }

        /// <summary>Bodies Revit drew as a shell, in world space.</summary>
        public IReadOnlyList<Solid> Shells => _shells;
        public int Volumeless { get; private set; }

        public void Saw(GeometryObject? item)
        {
            var name = item?.GetType().Name ?? "null";
            _kinds[name] = _kinds.TryGetValue(name, out var count) ? count + 1 : 1;
        }

        public void Note(string? note)
        {
            if (!string.IsNullOrWhiteSpace(note) && !_notes.Contains(note))
            {
                _notes.Add(note!);
            }
        }

        /// <summary>Drops the first <paramref name="count"/> shells, those kept from an earlier pass.</summary>
        public void DropShells(int count)
        {
            _shells.RemoveRange(0, count);
            Volumeless -= count;
        }

        public void Offer(Solid? solid, Transform? pending)
        {
            // Solids without faces are skipped entirely and do not count as solids.
            if (solid is null || solid.Faces is null || solid.Faces.Size == 0)
            {
                return;
            }
            var world = pending is null ? solid : GeometryTransforms.ToHostSolid(solid, pending);
            if (world is null)
            {
                Note("a solid from symbol geometry would not take the instance transform");
                return;
            }
            Solids++;
            // A larger body returns early, so it is never kept as a shell. Only volumes of zero or
            // less that are not the largest are recorded as shells.
            if (world.Volume > _largestVolume)
            {
                _largestVolume = world.Volume;
                Largest = world;
                return;
            }
            if (world.Volume <= 0d)
            {
                // Faces with no volume: a body drawn as a bare shell, kept so it can be closed or reported.
                Volumeless++;
                _shells.Add(world);
            }
        }

        public string Describe()
        {
            var sb = new StringBuilder();
            var total = 0;
            var kinds = new List<string>();
            foreach (var pair in _kinds)
            {
                total += pair.Value;
                kinds.Add(pair.Value.ToString(Culture) + " " + pair.Key);
            }
            sb.Append(total.ToString(Culture)).Append(" geometry object(s)");
            if (kinds.Count > 0)
            {
                sb.Append(" (").Append(string.Join(", ", kinds)).Append(')');
            }
            sb.Append(", ").Append(Solids.ToString(Culture)).Append(" solid(s) with faces");
            if (Volumeless > 0)
            {
                sb.Append(" of which ").Append(Volumeless.ToString(Culture)).Append(" with no volume - a body drawn as a shell, faces with nothing enclosed");
            }
            if (_notes.Count > 0)
            {
                sb.Append("; ").Append(string.Join("; ", _notes));
            }
            return sb.ToString();
        }
        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;
        /// <summary>
        /// The kinds are kept sorted by name, so the survey lists them in a stable order.
        /// </summary>
        private readonly SortedDictionary<string, int> _kinds = new(StringComparer.Ordinal);
        private readonly List<string> _notes = new();
        private readonly List<Solid> _shells = new();
    }
}
