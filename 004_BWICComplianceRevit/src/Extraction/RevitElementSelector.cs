using Autodesk.Revit.DB;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Revit.Interop;
using BWICCompliance.Revit.Versioning;
using DbElement = Autodesk.Revit.DB.Element;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// Selects an element in the model and zooms to it.
///
/// Revit can only select elements of the open document, so a reference from a linked model
/// falls back to zooming to its bounding box, brought through the link's transform.
/// </summary>
internal sealed class RevitElementSelector : IElementSelector
{
    private readonly IRevitTaskRunner _taskRunner;
    private readonly IRevitVersionAdapter _versionAdapter;
    private readonly ModelSourceRegistry _registry;
    private readonly IAppLogger _logger;

    public RevitElementSelector(
        IRevitTaskRunner taskRunner,
        IRevitVersionAdapter versionAdapter,
        ModelSourceRegistry registry,
        IAppLogger logger)
    {
        _taskRunner = taskRunner ?? throw new ArgumentNullException(nameof(taskRunner));
        _versionAdapter = versionAdapter ?? throw new ArgumentNullException(nameof(versionAdapter));
        _registry = registry ?? throw new ArgumentNullException(nameof(registry));
        _logger = logger?.ForScope(nameof(RevitElementSelector)) ?? throw new ArgumentNullException(nameof(logger));
    }

    public Task<SelectionOutcome> ShowAsync(ElementRef reference, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(reference);
        return _taskRunner.RunAsync(context => Show(context, reference), cancellationToken);
    }

    private SelectionOutcome Show(IRevitContext context, ElementRef reference)
    {
        var uiDocument = ((RevitContext)context).UiDocument;
        if (uiDocument is null) {
            return SelectionOutcome.Failed("No document is open, so there is nothing to show the element in.");
        }

        var document = uiDocument.Document;

        // A failed resolve is reported as stale results, since references come from an earlier
        // scan.
        if (!TryResolve(reference, document, out var element, out var isLinked)) {
            return SelectionOutcome.Failed(
                $"Element {reference.Id} is not in the model any more. "
                + "Re-run the scan — the results were produced from an earlier state.");
        }

        // A null view gives the model-space box, not one clipped by a view.
        var box = element.get_BoundingBox(view: null);

        if (isLinked) {
            // A linked element cannot be selected, so with no box there is nothing left to do.
            if (box is null) return SelectionOutcome.Failed("The element is in a linked model and has no geometry to zoom to.");
            ZoomTo(uiDocument, Transformed(box, reference));
            return SelectionOutcome.ZoomedOnly(
                "The view has moved to the element. It lives in a linked model, so Revit cannot select it from here — open the link to work on it directly.");
        }

        try {
            // Replaces the current selection with just this element.
            uiDocument.Selection.SetElementIds(new List<ElementId> { element.Id });
        } catch (Autodesk.Revit.Exceptions.ApplicationException ex) {
            _logger.Warn($"Could not select element {reference.Id}: {ex.Message}");
            // If selection fails, zooming still helps the user find the element.
            if (box is not null) {
                ZoomTo(uiDocument, box);
                return SelectionOutcome.ZoomedOnly("The view has moved to the element, but Revit would not select it.");
            }
            return SelectionOutcome.Failed("Revit would not select the element: " + ex.Message);
        }

        // Selection without geometry still counts as shown; the view just stays where it is.
        if (box is not null) ZoomTo(uiDocument, box);

        return SelectionOutcome.Shown();
    }

    // ----------------------------------------------------------------------
    // Resolution
    // ----------------------------------------------------------------------

    /// <summary>
    /// Finds the element wherever it lives. A UniqueId search in the host is a direct lookup;
    /// for a linked element it also fixes the case where the host and the link share an id.
    /// </summary>
    private bool TryResolve(ElementRef reference, Document host, out DbElement element, out bool isLinked)
    {
        isLinked = false;

        // The host first, then every known model: a unique id is unique within its own document.
        element = ByUniqueId(host, reference);
        if (element is not null) return true;

        foreach (var entry in _registry.Known) {
            // The host was already searched above.
            if (entry.Document.Equals(host)) continue;
            element = ByUniqueId(entry.Document, reference);
            if (element is not null) { isLinked = true; return true; }
        }

        // Id lookup is the last resort; ids are only unique within a document, so the reference's
        // source decides which document is used.
        var candidate = DocumentFor(reference, host, out var linkedHint);
        if (candidate is not null) {
            element = ById(candidate, reference);
            if (element is not null) { isLinked = linkedHint; return true; }
        }
        return false;
    }

    private Document? DocumentFor(ElementRef reference, Document host, out bool isLink)
    {
        isLink = false;
        // A reference not from a link is looked up by id in the host.
        if (!reference.IsFromLink) return host;

        if (_registry.TryGet(reference.Source, out var entry)) {
            isLink = true;
            return entry.Document;
        }

        // A link that is no longer registered cannot be searched by id.
        return null;
    }

    private DbElement? ByUniqueId(Document document, ElementRef reference)
    {
        // A blank UniqueId skips the lookup and leaves the id path to try.
        if (string.IsNullOrWhiteSpace(reference.UniqueId)) return null;
        try { return document.GetElement(reference.UniqueId); }
        catch (Autodesk.Revit.Exceptions.ApplicationException) { return null; }
    }

    private DbElement? ById(Document document, ElementRef reference)
    {
        try { return document.GetElement(_versionAdapter.CreateElementId(reference.Id)); }
        catch (Autodesk.Revit.Exceptions.ApplicationException) { return null; }
    }

    // ----------------------------------------------------------------------
    // View
    // ----------------------------------------------------------------------

    /// <summary>
    /// The element's box in model space.
    ///
    /// Selection and zoom both act on the host model, so an element from a linked model is
    /// brought across its link's transform — otherwise the view would move to a place
    /// nowhere near the thing being shown.
    /// </summary>
    private BoundingBoxXYZ Transformed(BoundingBoxXYZ box, ElementRef reference)
    {
        // An unregistered source or identity transform leaves the box as it is.
        if (!_registry.TryGet(reference.Source, out var entry) || !entry.NeedsTransform) return box;

        var transform = entry.Transform;
        var a = transform.OfPoint(box.Min);
        var b = transform.OfPoint(box.Max);

        // Rotation can swap the corners, e.g. a 180° turn maps Min to the larger coordinates, so
        // each axis is re-ordered.
        return new BoundingBoxXYZ {
            Min = new XYZ(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z)),
            Max = new XYZ(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z)),
        };
    }

    private void ZoomTo(Autodesk.Revit.UI.UIDocument uiDocument, BoundingBoxXYZ box)
    {
        // A little air around the element.
        const double pad = 3.0; // feet
        // Pads 3 ft on every side, so a 1 ft box becomes a 7 ft rectangle.
        var min = new XYZ(box.Min.X - pad, box.Min.Y - pad, box.Min.Z - pad);
        var max = new XYZ(box.Max.X + pad, box.Max.Y + pad, box.Max.Z + pad);

        // Every open view is zoomed; one that refuses is logged and the others still move.
        foreach (var view in uiDocument.GetOpenUIViews()) {
            try { view.ZoomAndCenterRectangle(min, max); }
            catch (Autodesk.Revit.Exceptions.ApplicationException ex) { _logger.Debug("View would not zoom: " + ex.Message); }
        }
    }
}
