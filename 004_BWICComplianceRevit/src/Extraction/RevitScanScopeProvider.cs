using Autodesk.Revit.DB;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// Offers what a scan could read, against the document that is active. Every element read runs on the
/// Revit API thread; only the finished lists cross back out.
/// </summary>
/// <remarks>
/// The allowed categories are the project's detection rules - the same list the scan filters by - so
/// the count beside each one is the number the scan will find, and a category no rule matches is not
/// counted at all, because it cannot become a requirement and would only look like something found. The
/// active-view count is taken while that view is active: counting a category needs somewhere to ask.
/// </remarks>
internal sealed class RevitScanScopeProvider : IScanScopeProvider
{
    readonly IRevitTaskRunner _taskRunner;
    readonly IProjectSettingsStore _settings;
    readonly IRevitSession _session;
    readonly IAppLogger _logger;

    public RevitScanScopeProvider(
        IRevitTaskRunner taskRunner,
        IProjectSettingsStore settings,
        IRevitSession session,
        IAppLogger logger)
    {
        _taskRunner = taskRunner ?? throw new ArgumentNullException(nameof(taskRunner));
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _logger = logger?.ForScope(nameof(RevitScanScopeProvider)) ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public Task<ScanScopeOffer> OfferAsync(CancellationToken cancellationToken = default)
        => _taskRunner.RunAsync(context => Read(context, withOpenings: true, cancellationToken), cancellationToken);

    /// <inheritdoc />
    public Task<ScanScopeOffer> SourcesOnlyAsync(CancellationToken cancellationToken = default)
        => _taskRunner.RunAsync(context => Read(context, withOpenings: false, cancellationToken), cancellationToken);

    ScanScopeOffer Read(IRevitContext context, bool withOpenings, CancellationToken cancellationToken)
    {
        // The task runner hands back its own context type; the document and active view are only
        // reachable through it.
        var revit = (Interop.RevitContext)context;
        var document = revit.Document;
        if (document is null)
        {
            // No document gives an empty offer rather than an exception, so the caller can show
            // the reason the way it shows any other refusal.
            return new ScanScopeOffer(null, false, "No document is open.",
                Array.Empty<ScanCategoryOffer>(), Array.Empty<ScanLinkOffer>(), null);
        }

        var activeView = revit.ActiveView;
        var scannable = ViewVisibility.CanScanView(activeView);
        // A document without a usable identifier has no project settings to load, so the default
        // detection rules decide the categories instead.
        var guid = _session.ActiveDocumentGuid;
        var allowed = AllowedCategories((string.IsNullOrWhiteSpace(guid)
            ? BwicDetectionSettings.CreateDefault()
            : _settings.LoadDetectionSettings(guid)));

        var viewName = activeView?.Name;
        var whyNot = scannable ? null : ViewVisibility.CaveatFor(activeView);
        // A sources-only read skips both category counting and opening listing, which walk every
        // element of each allowed category; links are still read either way.
        var categories = withOpenings
            ? CountCategories(document, activeView, scannable, allowed, cancellationToken)
            : Array.Empty<ScanCategoryOffer>();
        var links = ReadLinks(document, activeView, scannable, cancellationToken);
        var openings = withOpenings
            ? ReadOpenings(document, activeView, scannable, allowed, cancellationToken)
            : Array.Empty<ScanOpeningOffer>();

        return new ScanScopeOffer(
            viewName,
            scannable,
            whyNot,
            categories,
            links,
            openings,
            ViewsASectionBox: scannable && ViewVisibility.SectionBoxOf(activeView) is not null);
    }

    /// <summary>
    /// Asks how many elements of each allowed category the document holds, and - where the active view
    /// could be read - how many of those it actually draws. Counting asks Revit the same question the
    /// extractor will, so the number shown is the number found.
    /// </summary>
    IReadOnlyList<ScanCategoryOffer> CountCategories(
        Document document, View? activeView, bool scannable, IReadOnlyList<string> allowed,
        CancellationToken cancellationToken)
    {
        var results = new List<ScanCategoryOffer>();
        foreach (var name in allowed)
        {
            // Cancellation is checked once per category, before the two collector passes it costs.
            cancellationToken.ThrowIfCancellationRequested();
            // A rule may name a string that is not a built-in category; it is logged and skipped
            // so one bad rule cannot stop the rest being counted.
            if (!Enum.TryParse(name, ignoreCase: true, out BuiltInCategory category))
            {
                _logger.Warn($"Detection rule names an unknown category '{name}'.");
                continue;
            }

            // The visible count stays 0 whenever the active view cannot be scanned, so a category
            // can show model elements with none drawn.
            int model;
            int visible = 0;
            try
            {
                model = new FilteredElementCollector(document)
                    .OfCategory(category)
                    .WhereElementIsNotElementType()
                    .ToElementIds()
                    .Count;

                if (scannable && activeView is not null)
                {
                    // This builds the same view-limited collector the scan uses, section box
                    // included, so the count matches what the scan will find.
                    visible = ViewVisibility.ActiveDocumentView(document, activeView)
                        .Collector(document)
                        .OfCategory(category)
                        .WhereElementIsNotElementType()
                        .ToElementIds()
                        .Count;
                }
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException failure)
            {
                _logger.Warn($"Could not count '{name}': {failure.Message}");
                // A category Revit will not count is left out of the offer entirely rather than
                // shown with a misleading zero.
                continue;
            }

            results.Add(new ScanCategoryOffer(name, Friendly(name), model, visible));
        }

        return results;
    }

    /// <summary>
    /// The categories the project's configuration could read anything from - its enabled detection
    /// rules, in order, without repeating one several rules share.
    /// </summary>
    static IReadOnlyList<string> AllowedCategories(BwicDetectionSettings detection)
    {
        var names = new List<string>();
        // Case-insensitive, so "OST_Doors" and "ost_doors" from two rules count as one category
        // and the first spelling seen is kept.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var rule in detection.Rules)
        {
            // Only enabled rules contribute; a disabled rule's categories are offered only if an
            // enabled one also names them.
            if (!rule.Enabled)
            {
                continue;
            }

            foreach (var category in rule.Categories)
            {
                if (!string.IsNullOrWhiteSpace(category) && seen.Add(category))
                {
                    names.Add(category);
                }
            }
        }

        return names;
    }

    /// <summary>
    /// Every opening that could be measured gets one row: the family and its type - the two names that go
    /// into <see cref="Core.Opennings.OpeningMeasurement.ElementDescription"/> - the level it is on, and
    /// whether it sits on the active view's plan, which is how the room the user is standing in is
    /// marked off.
    /// </summary>
    /// <remarks>
    /// A type without a family, or besides a category without one - a loose line, say - is left out
    /// rather than offered under a name nothing else could reproduce, because a measurement keyed on a
    /// blank description would collide with every other blank one. Level is read and shown, never taken
    /// as a measurement: whether a level is allowed to count at all is still decided later, against the
    /// configuration's location profile, where it belongs.
    /// </remarks>
    IReadOnlyList<ScanOpeningOffer> ReadOpenings(
        Document document, View? activeView, bool scannable, IReadOnlyList<string> allowed,
        CancellationToken cancellationToken)
    {
        var results = new List<ScanOpeningOffer>();
        foreach (var name in allowed)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!Enum.TryParse(name, ignoreCase: true, out BuiltInCategory category))
            {
                // An unknown category was already warned about while counting, so it is skipped
                // here without a second warning.
                continue;
            }

            // Which of these are on the active view's plan is read first. Read the same way the scan
            // reads it - same view, same hidden categories - it is the elements the user can see drawn
            // there, which is the point.
            var onPlan = new HashSet<string>(StringComparer.Ordinal);
            if (scannable && activeView is not null)
            {
                try
                {
                    foreach (var element in ViewVisibility.ActiveDocumentView(document, activeView)
                        .Collector(document)
                        .OfCategory(category)
                        .WhereElementIsNotElementType())
                    {
                        // UniqueId is used rather than ElementId because it is the key each
                        // opening row carries; the set is checked against those keys below.
                        onPlan.Add(element.UniqueId);
                    }
                }
                catch (Autodesk.Revit.Exceptions.ApplicationException failure)
                {
                    // If the view cannot be enumerated, every opening of this category is simply
                    // offered as not on the plan.
                    _logger.Warn($"The active view could not be enumerated: {failure.Message}");
                }
            }

            try
            {
                foreach (var element in new FilteredElementCollector(document)
                    .OfCategory(category)
                    .WhereElementIsNotElementType())
                {
                    // Checked per element because this pass can be long, walking every instance of
                    // the category in the document.
                    cancellationToken.ThrowIfCancellationRequested();
                    var family = FamilyNameOf(element);
                    if (string.IsNullOrWhiteSpace(family))
                    {
                        continue;
                    }

                    results.Add(new ScanOpeningOffer(
                        element.UniqueId,
                        family,
                        TypeNameOf(element),
                        LevelNames.ReadOrDash(document, element),
                        name,
                        onPlan.Contains(element.UniqueId)));
                }
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException failure)
            {
                _logger.Warn($"Could not list '{name}': {failure.Message}");
            }
        }

        // Sorted across all categories at once, by family, then type, then level, all ignoring
        // case; category order from the rules is not kept.
        results.Sort((first, second) =>
        {
            var byFamily = string.Compare(first.FamilyName, second.FamilyName, StringComparison.OrdinalIgnoreCase);
            if (byFamily != 0)
            {
                return byFamily;
            }

            var byType = string.Compare(first.TypeName, second.TypeName, StringComparison.OrdinalIgnoreCase);
            return byType != 0 ? byType : string.Compare(first.LevelName, second.LevelName, StringComparison.OrdinalIgnoreCase);
        });
        return results;
    }

    /// <summary>
    /// The family a measurement row will carry for this element, or what Revit can say closest: the
    /// symbol's family for a family instance, otherwise the element's category name.
    /// </summary>
    static string FamilyNameOf(Element element)
    {
        try
        {
            if (element is FamilyInstance instance)
            {
                // An instance whose symbol or family cannot be read yields an empty name, which
                // the caller drops rather than offers.
                return instance.Symbol?.Family?.Name ?? string.Empty;
            }

            return element.Category?.Name ?? string.Empty;
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// The type a measurement row will carry - the symbol's name for a family instance, otherwise the
    /// element's own name.
    /// </summary>
    static string TypeNameOf(Element element)
    {
        try
        {
            if (element is FamilyInstance instance && instance.Symbol is not null)
            {
                return instance.Symbol.Name ?? string.Empty;
            }

            return element.Name ?? string.Empty;
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            return string.Empty;
        }
    }

    IReadOnlyList<ScanLinkOffer> ReadLinks(Document document, View? activeView, bool scannable, CancellationToken cancellationToken)
    {
        var results = new List<ScanLinkOffer>();
        // Filtered by class already; the type check below only narrows the element to the instance
        // type.
        foreach (var element in new FilteredElementCollector(document).OfClass(typeof(RevitLinkInstance)))
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (element is not RevitLinkInstance instance)
            {
                continue;
            }

            // An unloaded link, or one that fails to open, is still offered, marked as not loaded.
            var linked = TryOpen(instance);
            var isLoaded = linked is not null;

            // Whether the active view shows a loaded linked model at all, and through which view, is
            // only asked when the active view can be scanned; otherwise the link is offered as displayed.
            var viewDisplays = true;
            string? viewCaveat = null;
            if (scannable && activeView is not null && isLoaded)
            {
                var visibility = ViewVisibility.LinkedThrough(activeView, instance, linked!);
                viewDisplays = !visibility.ReadsNothing;
                // A caveat from the visibility read wins; otherwise a link shown through its own
                // view gets the note that only that view's contents are read.
                viewCaveat = visibility.Caveat
                    ?? (visibility.ViewId is not null
                        ? "Displayed by its own view, so only what that view draws is read."
                        : null);
            }

            results.Add(new ScanLinkOffer(instance.UniqueId, Name(instance), isLoaded, viewDisplays, viewCaveat));
        }

        results.Sort((first, second) => string.Compare(first.DisplayName, second.DisplayName, StringComparison.OrdinalIgnoreCase));
        return results;
    }

    static Document? TryOpen(RevitLinkInstance instance)
    {
        try
        {
            return instance.GetLinkDocument();
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            return null;
        }
    }

    static string Name(Element element)
    {
        try
        {
            return element.Name ?? "(unnamed link)";
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            return "(unnamed link)";
        }
    }

    /// <summary>
    /// A name for a category that has no display name to offer - <c>OST_MechanicalEquipment</c> reads
    /// better as <c>Mechanical Equipment</c>, and the live element does not care either way.
    /// </summary>
    static string Friendly(string builtInName)
    {
        // Only the exact uppercase "OST_" prefix is removed, since the comparison is ordinal.
        var withoutPrefix = builtInName.StartsWith("OST_", StringComparison.Ordinal)
            ? builtInName[4..]
            : builtInName;
        var builder = new System.Text.StringBuilder(withoutPrefix.Length + 8);
        for (var i = 0; i < withoutPrefix.Length; i++)
        {
            var character = withoutPrefix[i];
            // A space goes before an upper-case letter only after a non-upper one, so
            // "MechanicalEquipment" becomes "Mechanical Equipment" while a run like "HVAC" stays
            // together.
            if (i > 0 && char.IsUpper(character) && !char.IsUpper(withoutPrefix[i - 1]))
            {
                builder.Append(' ');
            }

            builder.Append(character);
        }

        return builder.ToString();
    }
}
