/*
 * Surveys material names from every searched document in the shared registry: visible walls,
 * floors and roofs through their construction layers, and visible elements in the configured
 * service categories through their material parameters. SurveyAsync first has the model source
 * provider re-resolve the registry, and only then runs Collect on the Revit task runner, because
 * Collect reads _registry.Searched and would otherwise walk stale documents. Each element yields
 * one MaterialObservation per material name it carries, or one row with a null name when it
 * carries none. An element whose reading throws a Revit ApplicationException is logged at debug
 * level and the survey moves on to the next element.
 */
using Autodesk.Revit.DB;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.Revit.Versioning;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// Material readings from the model.
/// </summary>
/// <remarks>
/// <para>
/// <b>Every</b> searched model is surveyed, the active document included.
/// Nothing is opened for this (a third-party model is never opened);
/// the documents are already there.
/// </para>
/// <para>
/// <b>Intersection detection is not run.</b> Reading a material needs no
/// overlap test, and running the detector just to throw away its output
/// would make a material sync as slow as a full scan. That is the point of
/// having a separate entry path to the extraction instead of reusing
/// <see cref="RevitModelSourceProvider" />.
/// </para>
/// </remarks>
internal sealed class RevitMaterialSurveyProvider : IMaterialSurveyProvider
{
    /// <summary>
    /// Host categories are fixed here, while service categories come from the settings on each
    /// survey.
    /// </summary>
    private static readonly BuiltInCategory[] HostCategories =
    {
        BuiltInCategory.OST_Walls,
        BuiltInCategory.OST_Floors,
        BuiltInCategory.OST_Roofs,
    };

    private readonly IRevitTaskRunner _taskRunner;
    private readonly IRevitVersionAdapter _versionAdapter;
    private readonly ModelSourceRegistry _registry;
    private readonly IModelSourceProvider _sources;
    /// <summary>
    /// Built in the constructor from the version adapter rather than injected, so it shares that
    /// adapter with the rest of the provider.
    /// </summary>
    private readonly HostConstructionReader _hosts;
    private readonly ParameterService _parameters;
    private readonly IAppLogger _logger;

    /// <param name="sources">
    /// Used to refresh the registry before each survey.
    /// </param>
    public RevitMaterialSurveyProvider(
        IRevitTaskRunner taskRunner,
        IRevitVersionAdapter versionAdapter,
        ModelSourceRegistry registry,
        IModelSourceProvider sources,
        IAppLogger logger)
    {
        _taskRunner = taskRunner ?? throw new ArgumentNullException(nameof(taskRunner));
        _versionAdapter = versionAdapter ?? throw new ArgumentNullException(nameof(versionAdapter));
        _registry = registry ?? throw new ArgumentNullException(nameof(registry));
        _sources = sources ?? throw new ArgumentNullException(nameof(sources));
        // The null check sits after the scoping call, so a null logger still ends in
        // ArgumentNullException rather than a NullReferenceException.
        _logger = logger?.ForScope(nameof(RevitMaterialSurveyProvider)) ?? throw new ArgumentNullException(nameof(logger));

        _hosts = new HostConstructionReader(versionAdapter, logger);
        _parameters = new ParameterService(versionAdapter);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<MaterialObservation>> SurveyAsync(
        ScanScopeSettings scope,
        IntersectionSettings settings,
        CancellationToken cancellationToken = default)
    {
        if (scope is null)
        {
            throw new ArgumentNullException(nameof(scope));
        }

        if (settings is null)
        {
            throw new ArgumentNullException(nameof(settings));
        }

        // Refresh first: the registry may still describe the previous model
        // (a link removed since), and the numbers are not needed here.
        await _sources.ResolveAsync(
            settings,
            scope,
            NullProgressReporter.Instance,
            cancellationToken).ConfigureAwait(false);

        // Collect calls the Revit API, so it goes through the task runner; the context argument is
        // ignored because the documents it needs come from the registry refreshed just above.
        return await _taskRunner.RunAsync(
            context => Collect(settings, cancellationToken),
            cancellationToken).ConfigureAwait(false);
    }

    private IReadOnlyList<MaterialObservation> Collect(
        IntersectionSettings settings,
        CancellationToken cancellationToken)
    {
        var observations = new List<MaterialObservation>();
        // Parsed once per survey and reused for every document, instead of once per registry
        // entry.
        var serviceCategories = ResolveServiceCategories(settings);

        foreach (var entry in _registry.Searched)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // An entry can be read for hosts, for services, for both or for neither, depending on
            // the purpose flags that the source provider stored in the registry.
            if (entry.ReadsHosts)
            {
                CollectHosts(entry, observations, cancellationToken);
            }

            // When none of the configured names parses to a category, the service pass is skipped
            // for every document rather than given an empty filter.
            if (entry.ReadsServices && serviceCategories.Length > 0)
            {
                CollectServices(entry, serviceCategories, settings, observations, cancellationToken);
            }
        }

        // The document count is every searched entry, including any that contributed no rows.
        _logger.Info($"Material survey: {observations.Count} material reading(s) from {_registry.Searched.Count} document(s).");
        return observations;
    }

    // ReSharper disable CognitiveComplexity -- two collectors that share a shape

    private void CollectHosts(
        ModelSourceRegistry.Entry entry,
        List<MaterialObservation> observations,
        CancellationToken cancellationToken)
    {
        // The visibility's collector narrows the document first, and IsVisible below then filters
        // each element it returns, so both checks apply.
        var elements = entry.Visibility.Collector(entry.Document)
            .WherePasses(new ElementMulticategoryFilter(HostCategories))
            .WhereElementIsNotElementType();

        foreach (var element in elements)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Stale elements and elements without a category are dropped, since the row needs a
            // category name and later reads need a valid element.
            if (element is null || !element.IsValidObject || element.Category is null)
            {
                continue;
            }

            if (!entry.Visibility.IsVisible(element))
            {
                continue;
            }

            try
            {
                // Layers are read with the direct bounding-box resolution method; only Layers,
                // TypeName and Kind are used from the result.
                var facts = _hosts.Read(element, entry, Core.Model.Modelling.HostResolutionMethod.DirectBoundingBox);
                // Falls back to the element's own name when the reader gives no usable type name.
                var typeName = Describe(element, facts.TypeName);
                var categoryName = element.Category.Name ?? string.Empty;
                var elementId = _versionAdapter.GetElementIdValue(element.Id);

                // There are three outcomes: one row per named layer; one null-name row when there
                // are layers but none is named; one null-name row when there are no layers. For
                // example, a wall with layers Brick, blank and Block yields two rows, Brick and
                // Block, while a wall whose layers are all blank yields one null row.
                if (facts.Layers is not null)
                {
                    var any = false;
                    foreach (var layer in facts.Layers)
                    {
                        if (string.IsNullOrWhiteSpace(layer.MaterialName))
                        {
                            continue;
                        }

                        any = true;
                        observations.Add(new MaterialObservation(
                            layer.MaterialName,
                            MaterialSide.Host,
                            entry.Source.DisplayName,
                            categoryName,
                            facts.Kind,
                            Core.Model.Values.ServiceType.Unknown,
                            typeName,
                            elementId,
                            entry.Source.IsLink));
                    }

                    // An unlayered host still gets one row, with no material name.
                    if (!any)
                    {
                        observations.Add(new MaterialObservation(
                            null,
                            MaterialSide.Host,
                            entry.Source.DisplayName,
                            categoryName,
                            facts.Kind,
                            Core.Model.Values.ServiceType.Unknown,
                            typeName,
                            elementId,
                            entry.Source.IsLink));
                    }
                }
                else
                {
                    observations.Add(new MaterialObservation(
                        null,
                        MaterialSide.Host,
                        entry.Source.DisplayName,
                        categoryName,
                        facts.Kind,
                        Core.Model.Values.ServiceType.Unknown,
                        typeName,
                        elementId,
                        entry.Source.IsLink));
                }
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException ex)
            {
                // The element is skipped with only a debug message, so a failed read shows up as a
                // missing row rather than an error.
                _logger.Debug("Could not read materials for host " + element.UniqueId + ": " + ex.Message);
            }
        }
    }

    private void CollectServices(
        ModelSourceRegistry.Entry entry,
        BuiltInCategory[] categories,
        IntersectionSettings settings,
        List<MaterialObservation> observations,
        CancellationToken cancellationToken)
    {
        var elements = entry.Visibility.Collector(entry.Document)
            .WherePasses(new ElementMulticategoryFilter(categories))
            .WhereElementIsNotElementType();

        foreach (var element in elements)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (element is null || !element.IsValidObject || element.Category is null)
            {
                continue;
            }

            if (!entry.Visibility.IsVisible(element))
            {
                continue;
            }

            try
            {
                // The type is null when the element's type id does not resolve to an ElementType;
                // Describe then falls back to the element name.
                var type = entry.Document.GetElement(element.GetTypeId()) as ElementType;
                var parameters = _parameters.ReadAll(element);
                // Names are found through the configured material parameter names, together with
                // every parameter value already read from the element.
                var materials = MaterialNameReader.Read(
                    entry.Document,
                    element,
                    type,
                    settings.MaterialParameterNames,
                    parameters,
                    _logger);

                var typeName = Describe(element, type?.Name);
                var elementId = _versionAdapter.GetElementIdValue(element.Id);
                var categoryId = _versionAdapter.GetElementIdValue(element.Category.Id);
                // Prefers the adapter's built-in category name, then the category's display name,
                // then an empty string; host rows use only the display name.
                var categoryName = _versionAdapter.GetBuiltInCategoryName(categoryId)
                    ?? element.Category.Name
                    ?? string.Empty;

                // A service that yields no material names still produces exactly one row, so every
                // visible service is represented in the survey.
                if (materials.Count == 0)
                {
                    // A service with no reading still occupies a row; the
                    // writer decides what an empty name means for it.
                    observations.Add(new MaterialObservation(
                        null,
                        MaterialSide.Service,
                        entry.Source.DisplayName,
                        categoryName,
                        Core.Model.Modelling.HostKind.Unknown,
                        Core.Model.Values.ServiceType.Unknown,
                        typeName,
                        elementId,
                        entry.Source.IsLink));
                    continue;
                }

                // Service rows always carry HostKind.Unknown and ServiceType.Unknown; the survey
                // records material names, not the classification of the service.
                foreach (var material in materials)
                {
                    // A service with several materials produces one row per name, and all of them
                    // share the same element id.
                    observations.Add(new MaterialObservation(
                        material,
                        MaterialSide.Service,
                        entry.Source.DisplayName,
                        categoryName,
                        Core.Model.Modelling.HostKind.Unknown,
                        Core.Model.Values.ServiceType.Unknown,
                        typeName,
                        elementId,
                        entry.Source.IsLink));
                }
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException ex)
            {
                _logger.Debug("Could not read materials for service " + element.UniqueId + ": " + ex.Message);
            }
        }
    }

    // ReSharper restore CognitiveComplexity

    private BuiltInCategory[] ResolveServiceCategories(IntersectionSettings settings)
    {
        // Names must match BuiltInCategory members exactly, including case: "OST_DuctCurves" is
        // accepted and "ost_ductcurves" is silently dropped. Duplicate names are kept as given.
        var result = new List<BuiltInCategory>(settings.ServiceCategories.Count);
        foreach (var name in settings.ServiceCategories)
        {
            if (Enum.TryParse(name, ignoreCase: false, out BuiltInCategory value))
            {
                result.Add(value);
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Returns typeName unless it is null or whitespace, otherwise the element's name, otherwise an
    /// empty string, so the row's type column is never null.
    /// </summary>
    private static string Describe(Element element, string? typeName)
        => !string.IsNullOrWhiteSpace(typeName) ? typeName : element.Name ?? string.Empty;
}
