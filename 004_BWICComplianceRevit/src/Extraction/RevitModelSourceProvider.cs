using Autodesk.Revit.DB;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Revit.Interop;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// Reads the open model and its loaded links.
/// </summary>
/// <remarks>
/// <para>
/// <b>Never loads a link.</b> No opening, reloading,
/// unloading or importing a third-party document. A link that is not loaded
/// in this session contributes nothing, and says so, instead of being opened
/// behind the engineer's back.
/// </para>
/// </remarks>
internal sealed class RevitModelSourceProvider : IModelSourceProvider
{
    private readonly IRevitTaskRunner _taskRunner;
    private readonly ModelSourceRegistry _registry;
    private readonly IAppLogger _logger;

    public RevitModelSourceProvider(
        IRevitTaskRunner taskRunner,
        ModelSourceRegistry registry,
        IAppLogger logger)
    {
        _taskRunner = taskRunner ?? throw new ArgumentNullException(nameof(taskRunner));
        _registry = registry ?? throw new ArgumentNullException(nameof(registry));
        _logger = logger?.ForScope(nameof(RevitModelSourceProvider)) ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public Task<IReadOnlyList<ModelSourceStatus>> ResolveAsync(
        IntersectionSettings settings,
        ScanScopeSettings scope,
        IProgressReporter progress,
        CancellationToken cancellationToken = default)
    {
        if (settings is null)
        {
            throw new ArgumentNullException(nameof(settings));
        }

        // A missing scope falls back to the default one.
        scope = scope ?? ScanScopeSettings.CreateDefault();
        progress ??= NullProgressReporter.Instance;

        return _taskRunner.RunAsync<IReadOnlyList<ModelSourceStatus>>(
            context => Resolve(context, settings, scope, progress, cancellationToken),
            cancellationToken);
    }

    private IReadOnlyList<ModelSourceStatus> Resolve(
        IRevitContext context,
        IntersectionSettings settings,
        ScanScopeSettings scope,
        IProgressReporter progress,
        CancellationToken cancellationToken)
    {
        // Revit-private, by design: the interop handle is how the bridge
        // reaches the document and the active view here.
        var revit = (RevitContext)context;
        var document = revit.Document
            ?? throw new InvalidOperationException("No document is open.");

        // A view is only looked at for active-view coverage; null here means the whole model is
        // read.
        var view = scope.Coverage == ScanCoverage.ActiveView ? revit.ActiveView : null;
        if (view is not null && !ViewVisibility.CanScanView(view))
        {
            // The view cannot be scanned: say so instead of quietly reading
            // something other than what was asked for.
            progress.ReportWarning(
                ViewVisibility.CaveatFor(view) + " The whole model was read instead.");
            view = null;
        }

        var sources = new List<ModelSourceStatus>();
        var entries = new List<ModelSourceRegistry.Entry>();

        // A null key asks the scope about the open model rather than any link.
        var hostPurpose = PurposeOf(scope, key: null);
        entries.Add(new ModelSourceRegistry.Entry(
            ModelSource.Host,
            document,
            transform: null,
            view is null ? ViewVisibility.WholeModel(document) : ViewVisibility.ActiveDocumentView(document, view),
            hostPurpose));

        if (hostPurpose == ScanPurpose.None)
        {
            // Still resolved — the elements inside remain resolvable — but
            // never searched. Logged rather than warned: it is the engineer's
            // own instruction to the scope, not a fault.
            _logger.Info("The open model is not searched for hosts or services: the scan scope excludes it. Its elements remain resolvable.");
            sources.Add(new ModelSourceStatus(ModelSource.Host, ModelSourceAvailability.Excluded,
                "Not searched — the scan settings exclude the open model."));
        }
        else
        {
            sources.Add(new ModelSourceStatus(ModelSource.Host, ModelSourceAvailability.Available, revision: DescribeRevision(document)));
        }

        // The open model's entry is still written to the registry here, replacing any link entries
        // from an earlier resolve.
        if (!settings.IncludeLinkedModels)
        {
            // Still registered, so a problem inside the open model can name
            // its file — but never searched.
            _registry.Reset(entries);
            _logger.Info("Linked models are switched off in the project settings.");
            return sources;
        }

        var instances = new FilteredElementCollector(document)
            .OfClass(typeof(RevitLinkInstance))
            .Cast<RevitLinkInstance>()
            .ToList();

        // Placements of one file share a name; each is numbered among the
        // placements of that file so they can be told apart.
        var totals = CountNames(document, instances);
        // Case-insensitive like CountNames, so positions and totals agree for names differing only
        // in case.
        var positions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        var availableLinks = 0;
        var excludedLinks = 0;
        var unavailableLinks = 0;
        var duplicateLinks = 0;

        foreach (var instance in instances)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var name = ReadLinkName(document, instance);
            var displayName = name;
            if (totals.TryGetValue(name, out var outOf) && outOf > 1)
            {
                positions.TryGetValue(name, out var before);
                positions[name] = before + 1;
                displayName = $"{name} (placement {before + 1} of {outOf})";
            }

            var linkDocument = TryGetLinkDocument(instance);
            var path = linkDocument?.PathName;
            var source = ModelSource.FromLink(instance.UniqueId, displayName, path);

            // Filters are checked before loading status, so an excluded link reports Excluded even
            // when it is also unloaded.
            if (!IsIncluded(name, displayName, settings))
            {
                excludedLinks++;
                sources.Add(new ModelSourceStatus(source, ModelSourceAvailability.Excluded,
                    "Excluded by the link filters in the project settings."));
                continue;
            }

            if (linkDocument is null)
            {
                unavailableLinks++;
                sources.Add(new ModelSourceStatus(source, ModelSourceAvailability.Unavailable,
                    "The link is not loaded in this session, so nothing inside it could be read. Load it and scan again."));
                continue;
            }

            var transform = TryGetTransform(instance);
            if (transform is null)
            {
                // An unreadable transform is counted with the unavailable links in the summary,
                // though its status is Unreadable.
                unavailableLinks++;
                sources.Add(new ModelSourceStatus(source, ModelSourceAvailability.Unreadable,
                    "The link's position could not be read, so its contents could not be placed in this model's coordinates."));
                continue;
            }

            // The same file placed twice at the same position is the same
            // building twice: two registry rows (keyed by the instance), two
            // observation sets in a survey, two dictionaries in a scan — so
            // every service found inside is reported once per placement.
            // Not recoverable downstream (ids live in separate documents),
            // so decline the duplicate and say so. Placements at different
            // positions are genuinely distinct and both scan.
            if (AlreadySearched(entries, linkDocument, transform, out var twin))
            {
                // Duplicates are counted apart from excluded and unavailable, and appear in the
                // summary only when there is at least one.
                duplicateLinks++;
                sources.Add(new ModelSourceStatus(source, ModelSourceAvailability.Duplicate,
                    "The same file is already being searched as '" + twin.Source.DisplayName + "', at the same position. Searching it twice would count every service in it twice. Only one placement is searched."));
                _logger.Warn(
                    $"Link '{displayName}' repeats '{twin.Source.DisplayName}' at the same " +
                    "position; the duplicate is not searched.");
                continue;
            }

            // Registered before the visibility is known: an element from an
            // invisible link still needs resolving so the inspector can say
            // where it is rather than inventing a centre.
            var purpose = PurposeOf(scope, instance.UniqueId);
            if (purpose is ScanPurpose.None)
            {
                // Registered, so its elements resolve and a problem inside
                // the file can name it — but never read.
                excludedLinks++;
                entries.Add(new ModelSourceRegistry.Entry(source, linkDocument, transform,
                    ViewVisibility.WholeModel(linkDocument), ScanPurpose.None));
                sources.Add(new ModelSourceStatus(source, ModelSourceAvailability.Excluded,
                    "Not searched — the scan settings exclude this link."));
                continue;
            }

            // Visibility depends on the link instance as seen through the active view, not only on
            // its document.
            var visibility = view is null
                ? ViewVisibility.WholeModel(linkDocument)
                : ViewVisibility.LinkedThrough(view, instance, linkDocument);

            if (visibility.ReadsNothing)
            {
                excludedLinks++;
                entries.Add(new ModelSourceRegistry.Entry(source, linkDocument, transform, visibility, purpose));
                sources.Add(new ModelSourceStatus(source, ModelSourceAvailability.Excluded,
                    "Not shown in the active view, so nothing in it was read."));
                continue;
            }

            if (visibility.Caveat is not null)
            {
                // Surfaced to the engineer, not only logged.
                progress.ReportWarning(visibility.Caveat);
                _logger.Info(visibility.Caveat);
            }

            availableLinks++;
            entries.Add(new ModelSourceRegistry.Entry(source, linkDocument, transform, visibility, purpose));
            sources.Add(new ModelSourceStatus(source, ModelSourceAvailability.Available,
                revision: DescribeRevision(linkDocument)));
        }

        // Reset replaces the whole registry, so links removed since the last resolve drop out;
        // this happens only after every instance was examined, so cancellation leaves the previous
        // registry in place.
        _registry.Reset(entries);

        _logger.Info(
            $"Model sources: this model plus {availableLinks} linked model(s) " +
            $"({excludedLinks} excluded by settings, {unavailableLinks} unavailable" +
            (duplicateLinks > 0 ? $", {duplicateLinks} duplicate placement(s) of a file already searched" : string.Empty) + ").");

        return sources;
    }

    // ReSharper disable once FlagArgument -- ScanScopeSettings.Reads is the single place this decision is made
    private static ScanPurpose PurposeOf(ScanScopeSettings scope, string? key)
        => scope is ScanScopeSettings { IsConfigured: false }
            ? ScanPurpose.Both
            : (scope.Reads(key, ScanPurpose.Hosts) ? ScanPurpose.Hosts : ScanPurpose.None)
            | (scope.Reads(key, ScanPurpose.Services) ? ScanPurpose.Services : ScanPurpose.None);

    private static Dictionary<string, int> CountNames(Document document, IReadOnlyList<RevitLinkInstance> instances)
    {
        var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var instance in instances)
        {
            var name = ReadLinkName(document, instance);
            counts[name] = counts.TryGetValue(name, out var value) ? value + 1 : 1;
        }

        return counts;
    }

    private static string ReadLinkName(Document document, RevitLinkInstance instance)
    {
        var linkType = document.GetElement(instance.GetTypeId()) as RevitLinkType;
        if (linkType is not null && !string.IsNullOrWhiteSpace(linkType.Name))
        {
            return linkType.Name;
        }

        // The instance's Name is "LinkTypeName : N".
        var name = instance.Name ?? string.Empty;
        var colon = name.IndexOf(" : ", StringComparison.Ordinal);
        return colon > 0 ? name[..colon] : name;
    }

    private static bool IsIncluded(string name, string displayName, IntersectionSettings settings)
    {
        foreach (var excluded in settings.ExcludedLinkNames)
        {
            if (Matches(name, displayName, excluded))
            {
                return false;
            }
        }

        // Exclusions win over inclusion filters; with no inclusion filters every link not excluded
        // is searched.
        if (settings.LinkNameFilters.Count == 0)
        {
            return true;
        }

        foreach (var filter in settings.LinkNameFilters)
        {
            if (Matches(name, displayName, filter))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Matched against both the link type Name (the file name, stable across placements, and what an
    /// engineer usually types) and the per-placement DisplayName (which disambiguates two placements
    /// of the same file). Either suffices, so an exclusion of "Structural" removes every placement of
    /// that file rather than only the rows whose placement label happened to include the word.
    /// </summary>
    private static bool Matches(string name, string displayName, string pattern)
        => !string.IsNullOrWhiteSpace(pattern)
           && (name.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0
               || displayName.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0);

    /// <summary>
    /// True when an already-registered source is the same document at the same position.
    /// </summary>
    /// <remarks>
    /// Document is the right identity: either way (same instance twice, or two instances of one file)
    /// the second adds nothing but double counting. The transform is what separates a genuine repeat
    /// from two streets of terrace plans placed at different origins.
    /// </remarks>
    private static bool AlreadySearched(
        IReadOnlyList<ModelSourceRegistry.Entry> entries,
        Document document,
        Transform transform,
        out ModelSourceRegistry.Entry twin)
    {
        foreach (var entry in entries)
        {
            // Reference identity is tried first; Equals covers two handles to the same linked
            // document.
            if (!ReferenceEquals(entry.Document, document) && !entry.Document.Equals(document))
            {
                continue;
            }

            if (SamePosition(entry.Transform, transform))
            {
                twin = entry;
                return true;
            }
        }

        twin = default!;
        return false;
    }

    private static bool SamePosition(Transform? left, Transform? right)
    {
        // A null transform counts as identity, so the open model's entry (no transform) equals a
        // link placed at the origin with no rotation.
        var a = left ?? Transform.Identity;
        var b = right ?? Transform.Identity;

        // The same tolerance is applied to the origin in feet and to the unit basis vectors, so
        // small rotations also count as the same position.
        const double tolerance = 0.0003; // model feet

        return a.Origin.IsAlmostEqualTo(b.Origin, tolerance)
               && a.BasisX.IsAlmostEqualTo(b.BasisX, tolerance)
               && a.BasisY.IsAlmostEqualTo(b.BasisY, tolerance)
               && a.BasisZ.IsAlmostEqualTo(b.BasisZ, tolerance);
    }

    private Document? TryGetLinkDocument(RevitLinkInstance instance)
    {
        try
        {
            var linked = instance.GetLinkDocument();
            // A handle that exists but is no longer valid is treated as not loaded;
            // GetLinkDocument only returns what is loaded, nothing is opened.
            return linked is not null && linked.IsValidObject ? linked : null;
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException ex)
        {
            _logger.Warn("Could not open a linked document: " + ex.Message);
            return null;
        }
    }

    private Transform? TryGetTransform(RevitLinkInstance instance)
    {
        try
        {
            return instance.GetTotalTransform();
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException ex)
        {
            _logger.Warn("Could not read a link's transform: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// What the document was when it was read. Not used to distinguish model
    /// generations, but so a report can say which
    /// file and saved location the issues were found in.
    /// </summary>
    private static string DescribeRevision(Document document)
    {
        var location = string.IsNullOrEmpty(document.PathName) ? document.Title : document.PathName;

        try
        {
            if (document.IsModelInCloud)
            {
                return location + " (cloud model)";
            }
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            // Not every model exposes this.
        }

        // A cloud model reports only "(cloud model)"; the workshared mark is added only for models
        // that are not in the cloud or whose cloud state could not be read.
        return document.IsWorkshared ? location + " (workshared)" : location;
    }
}
