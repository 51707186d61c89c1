using System.Collections.Concurrent;
using System.Diagnostics;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Resolution;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.Revit.Interop;
using BWICCompliance.Revit.Versioning;
using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;
using RevitBoundingBox = Autodesk.Revit.DB.BoundingBoxXYZ;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// Gathers every candidate MEP element across the configured categories and
/// the linked documents, and pairs each with the insulation wrapped around it.
/// Dimensions, system membership and insulation are read here, once, so the
/// evaluator never has to reach into Revit again.
/// </summary>
internal sealed class MepCandidateProvider : IMepCandidateProvider, IUnsearchedElementProvider
{
    private readonly IRevitTaskRunner _taskRunner;
    private readonly IRevitVersionAdapter _versionAdapter;
    private readonly ModelSourceRegistry _registry;
    private readonly ParameterService _parameters;
    private readonly IAppLogger _logger;

    public MepCandidateProvider(
        IRevitTaskRunner taskRunner,
        IRevitVersionAdapter versionAdapter,
        ModelSourceRegistry registry,
        IAppLogger logger)
    {
        _taskRunner = taskRunner ?? throw new ArgumentNullException(nameof(taskRunner));
        _versionAdapter = versionAdapter ?? throw new ArgumentNullException(nameof(versionAdapter));
        _registry = registry ?? throw new ArgumentNullException(nameof(registry));
        _logger = logger?.ForScope(nameof(MepCandidateProvider)) ?? throw new ArgumentNullException(nameof(logger));
        _parameters = new ParameterService(versionAdapter);
    }

    public Task<IReadOnlyList<MepCandidate>> CollectAsync(
        IntersectionSettings settings,
        IProgressReporter? progress,
        CancellationToken cancellationToken = default)
    {
        if (settings is null)
        {
            throw new ArgumentNullException(nameof(settings));
        }

        progress ??= NullProgressReporter.Instance;

        return _taskRunner.RunAsync(
            context => Collect(context, settings, progress, cancellationToken),
            cancellationToken);
    }

    private IReadOnlyList<MepCandidate> Collect(
        IRevitContext context,
        IntersectionSettings settings,
        IProgressReporter progress,
        CancellationToken cancellationToken)
    {
        // The cast assumes the runner always hands over a RevitContext. Any other IRevitContext
        // throws InvalidCastException here, not the message below.
        if (((RevitContext)context).Document is null)
        {
            throw new InvalidOperationException("No document is open.");
        }

        var timer = Stopwatch.StartNew();
        var categories = ResolveCategories(settings);

        // An empty Known means the sources were never resolved. An empty Searched list after
        // resolution is allowed and simply yields no candidates.
        if (_registry.Known.Count == 0)
        {
            throw new InvalidOperationException(
                "The documents to search were not resolved before collecting services. " +
                "This is a programming error: the scan must resolve its model sources first.");
        }

        // Only Searched entries are read. Entries that do not read services are skipped inside
        // CollectFrom.
        var sources = _registry.Searched;
        var candidates = new List<MepCandidate>();
        var totals = new Totals();

        for (var index = 0; index < sources.Count; index++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            CollectFrom(sources[index], categories, settings.MaterialParameterNames, candidates, totals, cancellationToken);
        }

        timer.Stop();
        _logger.Info(
            $"Collected {candidates.Count} MEP candidates from {sources.Count} document(s) and {categories.Length} categories " +
            $"({totals.PairedInsulation} insulations folded onto " +
            $"their host, {totals.InsulationFromHost} found by asking the host, {totals.StatedUninsulated} stated as carrying none, {totals.CannotBeInsulated} on categories Revit " +
            $"has no insulation element for, {totals.OrphanInsulation} unpaired, {totals.WithoutBoundingBox} without " +
            $"a bounding box, {totals.Skipped} unreadable) in {timer.ElapsedMilliseconds} ms.");

        if (totals.WithoutMaterial.Count > 0)
        {
            // The categories are ranked by count, highest first, so the categories most in need of
            // a material mapping lead the log line.
            var ranked = new List<KeyValuePair<string, int>>(totals.WithoutMaterial);
            ranked.Sort((left, right) => right.Value.CompareTo(left.Value));
            var described = new List<string>(ranked.Count);
            foreach (var category in ranked)
            {
                described.Add(category.Key + " " + category.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            _logger.Info(
                "Elements stating no material at all, by category: " + string.Join("; ", described) + ". They classify on " +
                "their names alone, which is often enough. Where a whole category is here, Map Materials is where to say " +
                "what its materials mean - a project rule is read before the built-in keywords and wins.");
        }

        if (totals.WithoutBoundingBox > 0)
        {
            progress.ReportWarning(
                $"{totals.WithoutBoundingBox} MEP elements have no bounding box and were not tested.");
        }

        // Closed-workset elements are not counted as missing a bounding box. They get their own
        // warning so that the two causes are told apart.
        if (totals.HiddenByWorkset > 0)
        {
            progress.ReportWarning(
                $"{totals.HiddenByWorkset} MEP element(s) were skipped because their " +
                "workset is closed in this project. Open the workset to include them.");
        }

        return candidates;
    }

    /// <summary>
    /// Reads one document. Everything it reads belongs to it, which is what lets
    /// the result carry the element's owning model with it - and a name is only
    /// ever resolved in that model.
    /// </summary>
    private void CollectFrom(
        ModelSourceRegistry.Entry entry,
        BuiltInCategory[] categories,
        IReadOnlyList<string> materialParameters,
        List<MepCandidate> candidates,
        Totals totals,
        CancellationToken cancellationToken)
    {
        if (!entry.ReadsServices)
        {
            return;
        }

        var inModel = entry.Visibility
            .Collector(entry.Document)
            .WherePasses(new ElementMulticategoryFilter(categories))
            .WhereElementIsNotElementType();

        // Insulation is collected apart, so that it can be folded onto the element
        // it wraps rather than answering as a penetration of its own.
        var services = new List<Element>();
        var insulation = new Dictionary<long, InsulationRecord>();

        foreach (var element in inModel)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Visibility is checked before the type test. A lining on a closed workset is
            // therefore neither paired nor reported as an orphan.
            if (!entry.Visibility.IsVisible(element))
            {
                // A hidden workset is not the same thing as no element, and the two
                // failure messages a reviewer reads should not be the same message.
                totals.HiddenByWorkset++;
                continue;
            }

            if (element is InsulationLiningBase lining)
            {
                TryRecordInsulation(lining, entry, insulation, totals);
                continue;
            }

            services.Add(element);
        }

        // A run is read first and whole, because its members keep their own names and
        // carry the insulation between them. Where the model does not group the parts,
        // no run is found and every element is read on its own.
        var runs = FabricationRuns.Identify(services, entry, _versionAdapter, _logger);
        var pairedChildren = new HashSet<long>();

        foreach (var element in services)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var elementId = _versionAdapter.GetElementIdValue(element.Id);

                // Insulation already folded from a child element is used first; only a
                // service that has none is asked of its host.
                InsulationRecord? wrapping;
                // A host found in the dictionary is marked as paired. The later pass over the
                // insulation then skips it, so it is not reported again as an orphan.
                if (insulation.TryGetValue(elementId, out var folded))
                {
                    wrapping = folded;
                    _ = pairedChildren.Add(elementId);
                }
                else
                {
                    wrapping = AskTheHost(entry, element, totals);
                }

                var candidate = Convert(
                    entry,
                    element,
                    wrapping,
                    materialParameters,
                    totals,
                    runs.TryGetValue(elementId, out var runId) ? runId : null);

                if (candidate is not null)
                {
                    candidates.Add(candidate);
                }
                else
                {
                    totals.WithoutBoundingBox++;
                }
            }
            catch (ApplicationException exception)
            {
                totals.Skipped++;
                _logger.Warn(
                    $"Could not read MEP element {_versionAdapter.GetElementIdValue(element.Id)} " +
                    $"in {entry.Source.DisplayName}: {exception.Message}");
            }
        }

        // The count is of hosts, not linings. Two linings on one pipe add one here, because only
        // the thickest was kept.
        totals.PairedInsulation += pairedChildren.Count;

        // Insulation whose host was not among the services read above is reported
        // as an element of its own.
        foreach (var wrapped in insulation)
        {
            if (pairedChildren.Contains(wrapped.Key))
            {
                continue;
            }

            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var candidate = Convert(
                    entry,
                    wrapped.Value.Element,
                    wrapping: null,
                    materialParameters,
                    totals);

                if (candidate is not null)
                {
                    candidates.Add(candidate);
                    totals.OrphanInsulation++;
                }
                else
                {
                    totals.WithoutBoundingBox++;
                }
            }
            catch (ApplicationException exception)
            {
                totals.Skipped++;
                _logger.Warn($"Could not read an insulation element in {entry.Source.DisplayName}: {exception.Message}");
            }
        }
    }

    public Task<IReadOnlyList<NoticedElement>> NoticeAsync(
        IntersectionSettings settings,
        IProgressReporter? progress,
        CancellationToken cancellationToken = default)
    {
        if (settings is null)
        {
            throw new ArgumentNullException(nameof(settings));
        }

        return _taskRunner.RunAsync(
            context => Notice(context, settings, cancellationToken),
            cancellationToken);
    }

    /// <summary>
    /// Names what is in the openings that are never tested, so that a finding can
    /// say "the dishwasher waste in the kitchen floor" instead of "an opening".
    /// </summary>
    private IReadOnlyList<NoticedElement> Notice(
        IRevitContext context,
        IntersectionSettings settings,
        CancellationToken cancellationToken)
    {
        var noticed = new List<NoticedElement>();

        // These are the categories this scan does not search for services. Unknown names are
        // dropped without a warning, unlike in ResolveCategories.
        var categories = ResolveQuietly(CategoryCatalogue.NotSearchedAmong(settings.ServiceCategories));
        // There is nothing to name when every category is searched, or before the sources are
        // resolved. Unlike Collect, this returns an empty list instead of throwing.
        if (categories.Length == 0 || _registry.Known.Count == 0)
        {
            return noticed;
        }

        var timer = System.Diagnostics.Stopwatch.StartNew();
        foreach (var entry in _registry.Searched)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (entry.ReadsServices)
            {
                NoticeFrom(entry, categories, noticed, cancellationToken);
            }
        }

        timer.Stop();
        _logger.Info(
            $"Noticed {noticed.Count} element(s) in {categories.Length} categor(ies) this " +
            $"scan does not search, for {timer.ElapsedMilliseconds} ms, so that a blank opening can say what is in it.");

        return noticed;
    }

    private void NoticeFrom(
        ModelSourceRegistry.Entry entry,
        BuiltInCategory[] categories,
        List<NoticedElement> noticed,
        CancellationToken cancellationToken)
    {
        FilteredElementCollector collector;
        try
        {
            collector = entry.Visibility
                .Collector(entry.Document)
                .WherePasses(new ElementMulticategoryFilter(categories))
                .WhereElementIsNotElementType();
        }
        catch (ApplicationException exception)
        {
            // A host version that will not filter by these categories loses only the
            // names, never the report - the same posture the rest of the provider takes.
            _logger.Info(
                $"The categories outside the search could not be filtered in {entry.Source.DisplayName}: {exception.Message}");
            return;
        }

        foreach (var element in collector)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Elements that fail these checks are dropped silently. Naming is an enrichment, so
            // nothing is counted or warned about.
            if (element is null || !element.IsValidObject || element.Category is null)
            {
                continue;
            }

            if (!entry.Visibility.IsVisible(element))
            {
                continue;
            }

            var box = GeometryTransforms.TryReadBoundingBox(element, entry.Transform);
            if (box is null)
            {
                continue;
            }

            var elementType = entry.Document.GetElement(element.GetTypeId()) as ElementType;
            var categoryId = _versionAdapter.GetElementIdValue(element.Category.Id);
            var builtIn = _versionAdapter.GetBuiltInCategoryName(categoryId) ?? element.Category.Name ?? string.Empty;

            noticed.Add(new NoticedElement(
                new ElementRef(element.UniqueId, _versionAdapter.GetElementIdValue(element.Id), entry.Source),
                builtInCategory: builtIn,
                categoryName: element.Category.Name ?? CategoryCatalogue.Words(builtIn),
                familyName: elementType?.FamilyName ?? string.Empty,
                typeName: elementType?.Name ?? element.Name ?? string.Empty,
                boundingBox: box.Value));
        }
    }

    /// <summary>
    /// Resolves what remains after the configured categories are removed. A name the
    /// host does not know is dropped rather than failing the read, because naming is
    /// an enrichment of the report and never a reason to lose it.
    /// </summary>
    private static BuiltInCategory[] ResolveQuietly(IReadOnlyList<string> names)
    {
        var resolved = new List<BuiltInCategory>(names.Count);
        foreach (var name in names)
        {
            if (Enum.TryParse(name, ignoreCase: true, out BuiltInCategory category))
            {
                resolved.Add(category);
            }
        }

        return resolved.ToArray();
    }

    private BuiltInCategory[] ResolveCategories(IntersectionSettings settings)
    {
        var resolved = new List<BuiltInCategory>(settings.ServiceCategories.Count);

        foreach (var name in settings.ServiceCategories)
        {
            if (Enum.TryParse(name, ignoreCase: true, out BuiltInCategory category))
            {
                resolved.Add(category);
            }
            else
            {
                _logger.Warn($"Service category '{name}' is not a known Revit category and will never match.");
            }
        }

        // Throwing here stops the scan outright. An empty category list would otherwise report a
        // model with no penetrations as if it had passed.
        if (resolved.Count == 0)
        {
            throw new InvalidOperationException(
                "No valid service categories are configured, so no penetrations could be found.");
        }

        return resolved.ToArray();
    }

    /// <summary>
    /// Asks the host rather than the child element.
    ///
    /// A service does not have to be paired with an insulation element for Revit to
    /// know what is wrapped on it - the host records that itself. Without this, a
    /// service with no separately collected insulation element would say nothing at
    /// all about its insulation.
    /// </summary>
    private InsulationRecord? AskTheHost(
        ModelSourceRegistry.Entry entry,
        Element element,
        Totals totals)
    {
        // Convert has already rejected elements with no category, so this guard only matters for
        // other callers.
        if (element?.Category is null)
        {
            return null;
        }

        var categoryId = _versionAdapter.GetElementIdValue(element.Category.Id);
        var builtInName = _versionAdapter.GetBuiltInCategoryName(categoryId) ?? string.Empty;

        // Revit only holds an insulation element of its own for pipes and ducts.
        // Asking any other element says nothing it did not already know, so the
        // categories it can never apply to are not asked.
        if (!InsulationCapability.IsHeldAsASeparateElement(builtInName))
        {
            // These categories get an explicit "none" record instead of null. A null here would
            // leave the candidate to fall back on the fabrication section's insulation.
            if (InsulationCapability.CannotCarryAny(builtInName))
            {
                totals.CannotBeInsulated++;
                return new InsulationRecord(
                    element,
                    new InsulationSpec(InsulationKind.None, null, null, InsulationContinuity.NotApplicable,
                        ValueProvenance.FromBuiltInParameter(
                            $"Revit models insulation only on pipes and ducts; {element.Category.Name} cannot carry an insulation element, so the model states none"),
                        false),
                    boundingBox: null);
            }

            // This is a category that is neither held as a separate element nor ruled out. Null
            // lets the fabrication section's insulation, if any, stand.
            return null;
        }

        ICollection<ElementId> ids;
        try
        {
            ids = InsulationLiningBase.GetInsulationIds(entry.Document, element.Id);
        }
        catch (ApplicationException)
        {
            return null;
        }
        catch (ArgumentException)
        {
            return null;
        }

        if (ids is null || ids.Count == 0)
        {
            // Stated, so that a missing insulation reads as a fact about the model
            // rather than as an absence of anything to say.
            totals.StatedUninsulated++;
            return new InsulationRecord(
                element,
                new InsulationSpec(InsulationKind.None, null, null, InsulationContinuity.NotApplicable,
                    ValueProvenance.FromBuiltInParameter("Revit reports no insulation element on this service"),
                    false),
                boundingBox: null);
        }

        // Only the thickest is carried, and every one of them is asked: the host is
        // not known to return thickest-first.
        InsulationRecord? thickest = null;
        foreach (var id in ids)
        {
            // An id that does not resolve to a lining is skipped. If none resolve, the result is
            // null and InsulationFromHost is not counted.
            if (entry.Document.GetElement(id) is not InsulationLiningBase lining)
            {
                continue;
            }

            Length? thickness = lining.Thickness > 0
                ? Length.FromRevitFeet(lining.Thickness)
                : null;

            // This keeps the current pick unless the new one is strictly thicker. A pick with no
            // thickness gives way to any later lining, and a tie keeps the first one seen.
            if (thickest is not null
                && thickest.Value.Spec.Thickness is not null
                && (thickness is null || thickest.Value.Spec.Thickness.Value >= thickness.Value))
            {
                continue;
            }

            thickest = new InsulationRecord(
                lining,
                new InsulationSpec(
                    InsulationKind.Unknown,
                    lining.Name,
                    thickness,
                    InsulationContinuity.Unknown,
                    ValueProvenance.FromBuiltInParameter("insulation element thickness, read from the host"),
                    false),
                GeometryTransforms.TryReadBoundingBox(lining, entry.Transform));
        }

        if (thickest is not null)
        {
            totals.InsulationFromHost++;
        }

        return thickest;
    }

    private void TryRecordInsulation(
        InsulationLiningBase lining,
        ModelSourceRegistry.Entry entry,
        Dictionary<long, InsulationRecord> insulation,
        Totals totals)
    {
        // An insulation element that names no host cannot be paired, so it is counted
        // and reported rather than silently dropped.
        var host = lining.HostElementId;
        // A lining with no host is counted only in InsulationWithoutHost. That total is not in the
        // summary log line, so the warning here is the only trace of it.
        if (host is null || host == ElementId.InvalidElementId)
        {
            totals.InsulationWithoutHost++;
            _logger.Warn(
                $"An insulation element in {entry.Source.DisplayName} names no host element, so there is nothing to fold " +
                "it onto. It is in the model and it is not in this scan.");
            return;
        }

        var hostId = _versionAdapter.GetElementIdValue(host);

        Length? thickness = lining.Thickness > 0
            ? Length.FromRevitFeet(lining.Thickness)
            : null;

        var spec = new InsulationSpec(
            InsulationKind.Unknown,
            lining.Name,
            thickness,
            InsulationContinuity.Unknown,
            ValueProvenance.FromBuiltInParameter("insulation element thickness"),
            false);

        // Only the thickest wrapping a service is carried into the evaluation.
        if (insulation.TryGetValue(hostId, out var existing) &&
            existing.Spec.Thickness is not null &&
            (thickness is null || existing.Spec.Thickness.Value >= thickness.Value))
        {
            return;
        }

        insulation[hostId] = new InsulationRecord(
            lining,
            spec,
            GeometryTransforms.TryReadBoundingBox(lining, entry.Transform));
    }

    /// <summary>
    /// The smallest box that holds both boxes.
    /// </summary>
    private static Box3 Union(Box3 a, Box3 b) => new(
        new Point3(Math.Min(a.Min.X, b.Min.X), Math.Min(a.Min.Y, b.Min.Y), Math.Min(a.Min.Z, b.Min.Z)),
        new Point3(Math.Max(a.Max.X, b.Max.X), Math.Max(a.Max.Y, b.Max.Y), Math.Max(a.Max.Z, b.Max.Z)));

    /// <summary>
    /// Turns one service or insulation element into a candidate, or returns null when the element
    /// is invalid, has no category or has no bounding box. The caller counts a null as missing a
    /// bounding box, so any new reason to return null will be counted as that too.
    /// </summary>
    private MepCandidate? Convert(
        ModelSourceRegistry.Entry entry,
        Element element,
        InsulationRecord? wrapping,
        IReadOnlyList<string> materialParameters,
        Totals totals,
        string? runId = null)
    {
        if (element is null || !element.IsValidObject || element.Category is null)
        {
            return null;
        }

        // Every world-coordinate value below passes through the entry's transform, so
        // an element inside a linked site is measured where it stands, not where it
        // was drawn. The geometry contract lives in GeometryTransforms.
        var box = GeometryTransforms.TryReadBoundingBox(element, entry.Transform);
        if (box is null)
        {
            return null;
        }

        var envelope = box.Value;
        // The tested box is the service and its insulation together. For example, a pipe box from
        // 0 to 1 unioned with an insulation box from -0.1 to 1.1 tests from -0.1 to 1.1 on each
        // axis. An opening sized for the bare pipe can then be judged against what actually passes
        // through it.
        if (wrapping is { BoundingBox: { } wrappedBox })
        {
            envelope = Union(envelope, wrappedBox);
        }

        var elementType = entry.Document.GetElement(element.GetTypeId()) as ElementType;
        var categoryId = _versionAdapter.GetElementIdValue(element.Category.Id);
        var builtInCategory = _versionAdapter.GetBuiltInCategoryName(categoryId) ?? element.Category.Name ?? string.Empty;

        var reference = new ElementRef(
            element.UniqueId,
            _versionAdapter.GetElementIdValue(element.Id),
            entry.Source);

        var section = FabricationPartReader.Read(element, _logger);

        // A fabrication part's own section is used where it answers; otherwise the
        // element's own parameters are read.
        var dimensions = section.FormFactor == ServiceFormFactor.Unknown
            ? ReadDimensions(element)
            : Dimensions.Of(section);

        var parameters = _parameters.ReadAll(element);

        return new MepCandidate(
            reference,
            builtInCategory: builtInCategory,
            categoryName: element.Category.Name ?? string.Empty,
            familyName: elementType?.FamilyName ?? string.Empty,
            typeName: elementType?.Name ?? element.Name ?? string.Empty,
            boundingBox: envelope,
            serviceType: ClassifyByCategory(builtInCategory),
            formFactor: dimensions.FormFactor,
            outerDiameter: dimensions.OuterDiameter,
            width: dimensions.Width,
            height: dimensions.Height,
            systemName: ReadSystemName(element),
            materialNames: Materials(entry, element, elementType, materialParameters, parameters, totals),
            systemClassification: ReadSystemClassification(element),
            insulation: wrapping?.Spec ?? section.Insulation,
            levelNames: LevelNames.Read(entry.Document, element),
            parameters: parameters,
            fabricationPartRunId: runId,
            insulationElement: wrapping is { } wrap
                ? new ElementRef(
                    wrap.Element.UniqueId,
                    _versionAdapter.GetElementIdValue(wrap.Element.Id),
                    entry.Source)
                : null);
    }

    /// <summary>
    /// Reads every material name the element's own properties state.
    ///
    /// A service that states none is counted against its category, so that a project
    /// whose light tube said nothing can be told that, and shown the category it
    /// lives in - because that is the whole of what can be done about it, and it is
    /// a better use of a working session than being made to fix an individual
    /// element.
    /// </summary>
    private IReadOnlyList<string> Materials(
        ModelSourceRegistry.Entry entry,
        Element element,
        ElementType? type,
        IReadOnlyList<string> materialParameters,
        IReadOnlyDictionary<string, string> parameters,
        Totals totals)
    {
        var materials = MaterialNameReader.Read(entry.Document, element, type, materialParameters, parameters, _logger);

        if (materials.Count == 0)
        {
            var category = element.Category?.Name ?? "no category";
            // A missing key reads as 0, so the first element of a category stores a count of 1.
            totals.WithoutMaterial.TryGetValue(category, out var seen);
            totals.WithoutMaterial[category] = seen + 1;
        }

        return materials;
    }

    private static ServiceType ClassifyByCategory(string builtInCategory) =>
        CategoryCatalogue.Read(builtInCategory).Type;

    private Dimensions ReadDimensions(Element element) => element switch
    {
        Pipe pipe => Dimensions.Circular(
            ReadLengthParameter(pipe, BuiltInParameter.RBS_PIPE_OUTER_DIAMETER)
            ?? ReadLengthParameter(pipe, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM)),

        Duct duct => Ducted(duct),
        FlexDuct flex => Ducted(flex),

        FlexPipe flex => Dimensions.Circular(
            ReadLengthParameter(flex, BuiltInParameter.RBS_PIPE_OUTER_DIAMETER)
            ?? ReadLengthParameter(flex, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM)),

        CableTray tray => Dimensions.Rectangular(
            ReadLengthParameter(tray, BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM),
            ReadLengthParameter(tray, BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM)),

        Conduit conduit => Dimensions.Circular(
            ReadLengthParameter(conduit, BuiltInParameter.RBS_CONDUIT_OUTER_DIAM_PARAM)
            ?? ReadLengthParameter(conduit, BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM)),

        FamilyInstance instance => Dimensions.From(FittingCrossSection.Read(instance, _logger)),

        _ => Dimensions.Unknown,
    };

    private static Dimensions Ducted(Element duct)
    {
        // Circular first: a duct that answers with a diameter is circular, and the
        // rectangular parameters still exist (and read as zero) on it.
        var diameter = ReadLengthParameter(duct, BuiltInParameter.RBS_CURVE_DIAMETER_PARAM);
        if (diameter is not null)
        {
            return Dimensions.Circular(diameter);
        }

        return Dimensions.Rectangular(
            ReadLengthParameter(duct, BuiltInParameter.RBS_CURVE_WIDTH_PARAM),
            ReadLengthParameter(duct, BuiltInParameter.RBS_CURVE_HEIGHT_PARAM));
    }

    private static Length? ReadLengthParameter(Element element, BuiltInParameter parameter)
    {
        var value = element.get_Parameter(parameter);
        if (value is null || !value.HasValue || value.StorageType != StorageType.Double)
        {
            return null;
        }

        var feet = value.AsDouble();
        // Zero and negative lengths read as null, so Dimensions.Circular or Rectangular turns them
        // into Unknown instead of a zero-sized service.
        return feet > 0 ? Length.FromRevitFeet(feet) : null;
    }

    private static string? ReadSystemName(Element element)
    {
        var parameter = element.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM);
        return parameter is { HasValue: true } ? parameter.AsString() : null;
    }

    /// <summary>
    /// The type of system, used only in the absence of a usable system name.
    ///
    /// Three different parameters carry this, each tried in turn.
    /// </summary>
    private static string? ReadSystemClassification(Element element)
    {
        // The first parameter that exists wins, even if it has no value. A present but empty
        // classification therefore stops the fallback, and the method returns null.
        var parameter = element.get_Parameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM)
            ?? element.get_Parameter(BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_TYPE_PARAM)
            ?? element.get_Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_TYPE);

        return parameter is { HasValue: true } ? parameter.AsString() : null;
    }

    private sealed class Totals
    {
        public int WithoutBoundingBox { get; set; }

        public int Skipped { get; set; }

        public int PairedInsulation { get; set; }

        public int InsulationFromHost { get; set; }

        public int StatedUninsulated { get; set; }

        public int CannotBeInsulated { get; set; }

        public int InsulationWithoutHost { get; set; }

        public int OrphanInsulation { get; set; }

        public int HiddenByWorkset { get; set; }

        /// <summary>Elements that state no material at all, keyed by category.</summary>
        public Dictionary<string, int> WithoutMaterial { get; } = new(StringComparer.Ordinal);
    }

    private readonly struct InsulationRecord
    {
        public InsulationRecord(Element element, InsulationSpec spec, Box3? boundingBox)
        {
            Element = element;
            Spec = spec;
            BoundingBox = boundingBox;
        }

        public Element Element { get; }

        public InsulationSpec Spec { get; }

        public Box3? BoundingBox { get; }
    }

    private readonly struct Dimensions
    {
        private Dimensions(
            ServiceFormFactor formFactor,
            Length? outerDiameter,
            Length? width,
            Length? height)
        {
            FormFactor = formFactor;
            OuterDiameter = outerDiameter;
            Width = width;
            Height = height;
        }

        public ServiceFormFactor FormFactor { get; }

        public Length? OuterDiameter { get; }

        public Length? Width { get; }

        public Length? Height { get; }

        public static Dimensions Unknown => new(ServiceFormFactor.Unknown, null, null, null);

        public static Dimensions Circular(Length? diameter) => diameter is null
            ? Unknown
            : new(ServiceFormFactor.Circular, outerDiameter: diameter, width: null, height: null);

        public static Dimensions Rectangular(Length? width, Length? height) =>
            width is null || height is null
                ? Unknown
                : new(ServiceFormFactor.Rectangular, outerDiameter: null, width, height);

        /// <summary>
        /// Reads a connector's section.
        /// </summary>
        public static Dimensions From(ConnectorSection section) => section.FormFactor switch
        {
            ServiceFormFactor.Circular => Circular(section.OuterDiameter),
            ServiceFormFactor.Rectangular => Rectangular(section.Width, section.Height),
            _ => Unknown,
        };

        /// <summary>A fabrication part's own section answers the form factor and dimensions directly.</summary>
        public static Dimensions Of(FabricationPartReader.CrossSection section) => new(
            section.FormFactor, section.OuterDiameter, section.Width, section.Height);
    }
}
