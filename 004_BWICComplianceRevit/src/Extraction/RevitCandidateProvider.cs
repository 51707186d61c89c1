using System.Diagnostics;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Revit.Interop;
using BWICCompliance.Revit.Versioning;
using DbElement = Autodesk.Revit.DB.Element;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// Pulls candidate openings out of the Revit model.
///
/// Filtering is done by the database, not in memory: a collector restricted to certain categories
/// is vastly faster than enumerating an entire model. Only elements whose category is in the
/// configured set are materialised at all.
///
/// Geometry comes from the element's bounding box. The bounding box over-estimates
/// diagonal elements and clipped cores, which makes the acceptance check conservative — it flags
/// questionable cases rather than silently passing them.
/// </summary>
internal sealed class RevitCandidateProvider : ICandidateElementProvider
{
    private readonly IRevitTaskRunner _taskRunner;
    private readonly IRevitVersionAdapter _versionAdapter;
    private readonly ParameterService _parameters;
    private readonly IAppLogger _logger;

    /// <summary>
    /// Keyed by category id value; this lives as long as the provider, not a single run.
    /// </summary>
    private readonly Dictionary<long, string> _categoryNames = [];

    public RevitCandidateProvider(
        IRevitTaskRunner taskRunner,
        IRevitVersionAdapter versionAdapter,
        IAppLogger logger)
    {
        _taskRunner = taskRunner ?? throw new ArgumentNullException(nameof(taskRunner));
        _versionAdapter = versionAdapter ?? throw new ArgumentNullException(nameof(versionAdapter));
        _logger = logger?.ForScope(nameof(RevitCandidateProvider)) ?? throw new ArgumentNullException(nameof(logger));
        _parameters = new ParameterService(versionAdapter);
    }

    public Task<IReadOnlyList<CandidateElement>> CollectAsync(
        BwicDetectionSettings settings,
        ScanScopeSettings scope,
        IProgressReporter? progress,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // A missing scope means the default scope, not an empty one.
        scope ??= ScanScopeSettings.CreateDefault();
        progress ??= NullProgressReporter.Instance;

        // Revit API calls must run on the Revit thread, so the work is handed to the task runner.
        return _taskRunner.RunAsync(
            context => Collect(context, settings, scope, progress, cancellationToken),
            cancellationToken);
    }

    // ----------------------------------------------------------------------
    // Extraction (Revit thread)
    // ----------------------------------------------------------------------

    private IReadOnlyList<CandidateElement> Collect(
        IRevitContext context,
        BwicDetectionSettings settings,
        ScanScopeSettings scope,
        IProgressReporter progress,
        CancellationToken cancellationToken)
    {
        var document = ((RevitContext)context).Document
            ?? throw new InvalidOperationException("No document is open, so there is nothing to scan.");
        var stopwatch = Stopwatch.StartNew();

        var categories = ResolveCategories(settings, scope);

        // Active-view coverage only applies when that view can be scanned; otherwise the whole
        // model is read.
        var activeView = scope.Coverage == ScanCoverage.ActiveView ? ((RevitContext)context).ActiveView : null;
        var visibility = activeView is not null && ViewVisibility.CanScanView(activeView)
            ? ViewVisibility.ActiveDocumentView(document, activeView)
            : ViewVisibility.WholeModel(document);

        _logger.Info($"Collecting from {categories.Length} categories"
            + (visibility.ViewId is not null ? " in the active view" : " across the model")
            + (visibility.Bounds is not null ? ", within the section box" : string.Empty) + ".");

        // WhereElementIsNotElementType: the instances are what the user can see, the types are
        // the catalogue. Evaluating both would treat every opening twice.
        var collector = visibility.Collector(document)
            .WherePasses(new ElementMulticategoryFilter(categories))
            .WhereElementIsNotElementType();
        var chosen = ResolveChosen(document, scope);
        if (chosen is not null) {
            // An empty list, unlike null, means every chosen opening is gone, so nothing is
            // scanned rather than everything.
            if (chosen.Count == 0) {
                progress.ReportWarning("None of the BWIC openings selected in the scan settings are in this model any more, so nothing was scanned. Re-open the scan settings to choose from the openings that are there now.");
                return [];
            }
            // The id filter is added after the category filter, so a chosen element outside the
            // resolved categories is still left out.
            collector = collector.WherePasses(new ElementIdSetFilter(chosen));
            _logger.Info($"Restricted to {chosen.Count} selected BWIC opening(s).");
        }

        var candidates = new List<CandidateElement>();
        var skipped = 0;

        foreach (var element in collector) {
            // Checked per element so a long scan stops promptly when cancelled.
            cancellationToken.ThrowIfCancellationRequested();

            try {
                var candidate = Convert(document, element);
                if (candidate is not null) {
                    candidates.Add(candidate);
                } else {
                    skipped++;
                }
            } catch (Autodesk.Revit.Exceptions.ApplicationException ex) {
                skipped++;
                _logger.Warn($"Could not read element {_versionAdapter.GetElementIdValue(element.Id)}: {ex.Message}");
                progress.ReportWarning($"Element {element.Id} could not be read and was skipped.");
            }
        }

        stopwatch.Stop();
        _logger.Info($"Collected {candidates.Count} candidates ({skipped} skipped) "
            + $"in {stopwatch.ElapsedMilliseconds} ms.");

        return candidates;
    }

    /// <summary>
    /// What the user chose, or null when the whole model is wanted.
    ///
    /// Unknown ids are dropped rather than refused: a previously chosen opening can have been
    /// deleted or moved between runs, and scanning the rest is the useful answer.
    /// </summary>
    private ICollection<ElementId>? ResolveChosen(Document document, ScanScopeSettings scope)
    {
        // No keys means no restriction, signalled by null rather than an empty list.
        if (scope.OpeningKeys.Count == 0) return null;

        var resolved = new List<ElementId>(scope.OpeningKeys.Count);
        foreach (var key in scope.OpeningKeys) {
            if (string.IsNullOrWhiteSpace(key)) continue;
            try {
                // Keys are UniqueIds, so they stay valid across sessions where ElementIds could
                // change.
                var element = document.GetElement(key);
                if (element is not null && element.Id != ElementId.InvalidElementId) resolved.Add(element.Id);
            } catch (Autodesk.Revit.Exceptions.ApplicationException) {
                // Revit refuses a UniqueId that is not in the model, which is expected, not erroneous.
            }
        }

        // Blank and duplicate keys also count toward this shortfall.
        if (resolved.Count < scope.OpeningKeys.Count) {
            _logger.Warn((scope.OpeningKeys.Count - resolved.Count) + " selected BWIC opening(s) are no longer in this model.");
        }
        return resolved;
    }

    /// <summary>
    /// Union of the categories referenced by enabled rules.
    ///
    /// If any enabled rule names no category at all, or no category resolves, the fallback set is
    /// added to the union — otherwise an "any category" rule would silently never run.
    /// </summary>
    private BuiltInCategory[] ResolveCategories(BwicDetectionSettings settings, ScanScopeSettings scope)
    {
        var result = new HashSet<BuiltInCategory>();
        var anyCategory = false;

        foreach (var rule in settings.Rules) {
            if (!rule.Enabled) continue;
            if (rule.Categories.Count == 0) {
                anyCategory = true;
                continue;
            }
            foreach (var name in rule.Categories) {
                // When the scope lists opening categories, only rule categories in that list are
                // kept.
                if (scope.OpeningCategories.Count > 0 && !scope.OpeningCategories.Contains(name)) continue;
                // Names are BuiltInCategory enum names such as "OST_Doors", matched ignoring case.
                if (Enum.TryParse<BuiltInCategory>(name, ignoreCase: true, out var category)) {
                    result.Add(category);
                } else {
                    _logger.Warn($"Detection rule '{rule.Id}' names an unknown category '{name}'. It will never match.");
                }
            }
        }

        // If every category was filtered out or unknown, the fallback set stops the collector from
        // getting an empty filter.
        if (anyCategory || result.Count == 0) {
            _logger.Info("At least one enabled rule specifies no category, so the standard opening categories are included.");
            foreach (var category in FallbackCategories) result.Add(category);
        }

        return [.. result];
    }

    private CandidateElement? Convert(Document document, DbElement? element)
    {
        // An element deleted or invalidated during the scan is counted as skipped, not thrown.
        if (element is null || !element.IsValidObject) return null;

        var category = element.Category;
        if (category is null) return null;

        // An invalid or missing type id gives a null type, so type parameters come back as null.
        var elementType = document.GetElement(element.GetTypeId()) as ElementType;

        var reference = new ElementRef(
            element.UniqueId,
            _versionAdapter.GetElementIdValue(element.Id));

        // BuiltInCategory yields MEP category names ("OST_CableTray", "OST_DuctCurves"), which is
        // what a config that spans disciplines is written in. Category.Name is only the label a
        // designer sees ("Cable Tray", "Ducts"), so matching on it would miss every one of them.
        var categoryName = ResolveBuiltInCategoryName(category);
        var familyName = elementType?.FamilyName ?? string.Empty;
        // Without a type, the instance name stands in for the type name.
        var typeName = elementType?.Name ?? element.Name ?? string.Empty;

        return new CandidateElement(
            reference,
            categoryName,
            category.Name ?? string.Empty,
            familyName,
            typeName,
            _parameters.ReadAll(element),
            elementType is null ? null : _parameters.ReadAll(elementType),
            LevelNames.Read(document, element),
            ReadWorksetName(document, element),
            ReadPhaseName(document, element),
            element.DesignOption?.Name,
            ReadBoundingBox(element),
            ReadLocation(element));
    }

    /// <summary>
    /// The built-in category name, cached — it is asked for on every element and
    /// the answer never changes within a run.
    /// </summary>
    private string ResolveBuiltInCategoryName(Category category)
    {
        var builtInId = _versionAdapter.GetElementIdValue(category.Id);
        if (_categoryNames.TryGetValue(builtInId, out var cached)) return cached;

        // If no built-in name resolves, the displayed category name is cached instead.
        var name = _versionAdapter.GetBuiltInCategoryName(builtInId) ?? category.Name ?? string.Empty;
        _categoryNames[builtInId] = name;
        return name;
    }

    private static string? ReadWorksetName(Document document, DbElement element)
    {
        // Non-workshared documents have no worksets to name.
        if (!document.IsWorkshared) return null;
        try {
            var table = document.GetWorksetTable();
            return table.GetWorkset(element.WorksetId)?.Name;
        } catch (Autodesk.Revit.Exceptions.ApplicationException) {
            return null;
        }
    }

    private static string? ReadPhaseName(Document document, DbElement element)
    {
        // Elements with no creation phase get null rather than a lookup of an invalid id.
        if (element.CreatedPhaseId is null || element.CreatedPhaseId == ElementId.InvalidElementId) return null;
        return document.GetElement(element.CreatedPhaseId)?.Name;
    }

    private static Box3? ReadBoundingBox(DbElement element)
    {
        // Model space, in the element's own document, so nothing here is moved.
        return GeometryTransforms.TryReadBoundingBox(element, null);
    }

    private static Point3? ReadLocation(DbElement element)
    {
        // Only point locations are read; curve extents come from the bounding box.
        if (element.Location is not LocationPoint lp) return null;
        var p = lp.Point;
        // Revit coordinates are feet; the conversion happens in Point3.
        return Point3.FromRevitFeet(p.X, p.Y, p.Z);
    }

    // Fallback categories when rules do not constrain any.
    private static readonly BuiltInCategory[] FallbackCategories =
    [
        BuiltInCategory.OST_Windows,
        BuiltInCategory.OST_Doors,
        BuiltInCategory.OST_GenericModel,
        BuiltInCategory.OST_CableTray,
        BuiltInCategory.OST_Conduit,
        BuiltInCategory.OST_DuctCurves,
        BuiltInCategory.OST_FlexDuctCurves,
        BuiltInCategory.OST_PipeCurves,
        BuiltInCategory.OST_FlexPipeCurves,
        BuiltInCategory.OST_FabricationDuctwork,
        BuiltInCategory.OST_FabricationHangers,
    ];
}
