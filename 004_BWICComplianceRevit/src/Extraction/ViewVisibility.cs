using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;
using Autodesk.Revit.DB;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// What an active view means for an extraction: which elements it actually draws, and - when the view
/// it is reading is one Revit would not put its model in at all - why, so the extraction can say so out
/// loud.
/// </summary>
/// <remarks>
/// Two different limits are in play, and they are not the same thing:
/// <list type="bullet">
/// <item>The <b>view</b> (<see cref="ViewId"/>) limits what is read from the model being shown: Revit
/// already knows which elements a view displays, and <c>FilteredElementCollector(document, viewId)</c>
/// is the collector built for asking exactly that.</item>
/// <item>The <b>section box</b> (<see cref="SectionBoxOf"/>) of a 3D view limits it further.
/// <see cref="Collector"/> appends a <c>BoundingBoxIntersectsFilter</c> for it, in the single place
/// every extraction source builds its collector.</item>
/// </list>
/// For a linked model the host view decides whether the link is drawn at all, and whether it is
/// displayed through one of the linked model's own views.
/// </remarks>
internal sealed class ViewVisibility
{
    readonly WorksetTable? _worksets;
    /// <summary>
    /// Verdicts are cached per workset id, since many elements share a few worksets and each lookup
    /// goes to the workset table.
    /// </summary>
    readonly Dictionary<int, bool> _worksetVerdicts = new();

    ViewVisibility(
        ElementId? viewId,
        WorksetTable? worksets,
        string? caveat,
        Outline? bounds = null)
    {
        ViewId = viewId;
        _worksets = worksets;
        Caveat = caveat;
        Bounds = bounds;
    }

    /// <summary>The view whose visibility is in force, or <c>null</c> for the whole document.</summary>
    public ElementId? ViewId { get; }

    /// <summary>
    /// A note on how a linked model was read, when it could not be read through a view of its own.
    /// <c>null</c> when there is nothing to say.
    /// </summary>
    public string? Caveat { get; }

    /// <summary>
    /// The region of the document this view limits an extraction to - a 3D view's section box - or
    /// <c>null</c> when only <see cref="ViewId"/> limits it.
    /// </summary>
    public Outline? Bounds { get; }

    /// <summary>Whether the host view hides a linked model outright, so nothing is read through it.</summary>
    public bool ReadsNothing { get; private set; }

    /// <summary>Everything the document holds, less what closed or hidden worksets keep out.</summary>
    public static ViewVisibility WholeModel(Document document)
    {
        // No view and no bounds: everything is collected, and only the worksets filter in
        // IsVisible leaves anything out.
        return new ViewVisibility(null, WorksetsOf(document), null, null);
    }

    /// <summary>
    /// What the active view would draw, for the document it belongs to. Whether the view can be scanned
    /// at all is answered separately, before any of this is built - see <see cref="CanScanView"/>.
    /// </summary>
    public static ViewVisibility ActiveDocumentView(Document document, View? view)
    {
        if (view is null)
        {
            return WholeModel(document);
        }

        // An active-document view carries no workset table, so IsVisible passes everything; the
        // view itself already decides what is drawn.
        return new ViewVisibility(view.Id, null, null, SectionBoxOf(view));
    }

    /// <summary>
    /// The custom section box this view clips its geometry to, or <c>null</c> when it has none - no
    /// section box active at all, or a view that is not a 3D view.
    /// </summary>
    /// <remarks>
    /// Never throws: a view whose box cannot be read at all measures the whole model, as every other
    /// unreadable view does.
    /// </remarks>
    public static Outline? SectionBoxOf(View? view)
    {
        if (view is not View3D view3D || !view3D.IsSectionBoxActive)
        {
            return null;
        }

        try
        {
            var box = view3D.GetSectionBox();
            if (box is null || box.Min is null || box.Max is null)
            {
                return null;
            }

            // The box's corners are in its own coordinate space, which its transform maps into the
            // model; reading them as model coordinates would clip a rotated box against the wrong region.
            var transform = box.Transform ?? Transform.Identity;
            return OutlineOf(box.Min, box.Max, transform);
        }
        catch (ApplicationException)
        {
            return null;
        }
    }

    static Outline OutlineOf(XYZ min, XYZ max, Transform placement)
    {
        // The eight corners of the box, mapped through its own transform before taking bounds - an
        // axis-aligned bounding box is only axis-aligned in model space, so taking the min/max of the
        // raw box corners and then rotating them afterwards would return the wrong region for a
        // rotated box.
        XYZ[] corners =
        [
            new XYZ(min.X, min.Y, min.Z), new XYZ(max.X, min.Y, min.Z),
            new XYZ(min.X, max.Y, min.Z), new XYZ(max.X, max.Y, min.Z),
            new XYZ(min.X, min.Y, max.Z), new XYZ(max.X, min.Y, max.Z),
            new XYZ(min.X, max.Y, max.Z), new XYZ(max.X, max.Y, max.Z)
        ];

        Outline? outline = null;
        foreach (var corner in corners)
        {
            // A null or identity transform leaves the corner as it is, which skips a point mapping
            // that would change nothing.
            var mapped = placement is null || placement.IsIdentity ? corner : placement.OfPoint(corner);
            if (outline is null)
            {
                outline = new Outline(mapped, mapped);
            }
            else
            {
                outline.AddPoint(mapped);
            }
        }

        // There are always eight corners, so the outline is always set by this point.
        return outline!;
    }

    /// <summary>
    /// What the given host view would draw of the given linked model: nothing at all when the host view
    /// hides the link, the linked model's own view when the host displays the link through one that can
    /// be scanned, or otherwise the whole linked model with a caveat saying so. A host view's section
    /// box, mapped into the link's own coordinates, bounds the read either way.
    /// </summary>
    public static ViewVisibility LinkedThrough(View hostView, Element linkInstance, Document? linkDocument)
    {
        if (hostView is null || linkInstance is null)
        {
            // With no view or instance there is nothing to limit by, so the whole linked model is
            // read, less closed worksets.
            return WholeModel(linkDocument!);
        }

        if (IsLinkHidden(hostView, linkInstance))
        {
            // A link the host view switches off is not part of what this view is showing.
            return new ViewVisibility(null, null, null, null) { ReadsNothing = true };
        }

        var linkedView = LinkedViewOf(hostView, linkInstance);
        var bounds = BoundsInLink(hostView, linkInstance);
        // The linked view is only used if it exists in the link document and can itself be
        // scanned; otherwise the whole linked model is read with a caveat.
        if (linkedView is not null && linkedView != ElementId.InvalidElementId
            && linkDocument?.GetElement(linkedView) is View otherView && CanScanView(otherView))
        {
            return new ViewVisibility(linkedView, null, null, bounds);
        }

        return new ViewVisibility(
            null,
            WorksetsOf(linkDocument),
            $"'{Name(linkInstance)}' is displayed by host view, so Revit cannot say which of its elements this view draws. It was searched" +
            (bounds is null ? " in full" : " within the section box only") +
            ", excluding closed worksets.",
            bounds);
    }

    /// <summary>
    /// Whether an element is read at all: nothing is when the view hides the whole link, and otherwise
    /// an element on a user workset that is closed or not visible by default is left out.
    /// </summary>
    public bool IsVisible(Element element)
    {
        if (ReadsNothing)
        {
            return false;
        }

        if (_worksets is null || element is null)
        {
            return true;
        }

        // The cache key is the workset's integer id, which identifies it within this one document
        // only.
        var worksetId = element.WorksetId.IntegerValue;
        if (_worksetVerdicts.TryGetValue(worksetId, out var cached))
        {
            return cached;
        }

        var visible = true;
        try
        {
            var workset = _worksets.GetWorkset(element.WorksetId);
            if (workset is not null && workset.Kind == WorksetKind.UserWorkset)
            {
                // Only user worksets can hide an element; system worksets such as family or view
                // worksets always count as visible.
                visible = workset.IsOpen && workset.IsVisibleByDefault;
            }
        }
        catch (ApplicationException)
        {
            // An unreadable workset is treated as visible, so a lookup failure never drops
            // elements silently.
            visible = true;
        }

        _worksetVerdicts[worksetId] = visible;
        return visible;
    }

    /// <summary>
    /// The collector every extraction source starts from: limited to the view when there is one, and
    /// to <see cref="Bounds"/> when there are any.
    /// </summary>
    public FilteredElementCollector Collector(Document document)
    {
        var collector = ViewId is null
            ? new FilteredElementCollector(document)
            : new FilteredElementCollector(document, ViewId);

        // The bounding-box filter keeps elements whose box intersects the section box, so an
        // element that only partly crosses it is still collected.
        return Bounds is null ? collector : collector.WherePasses(new BoundingBoxIntersectsFilter(Bounds));
    }

    /// <summary>
    /// The host view's section box expressed in a linked model's own coordinate space, through the
    /// inverse of the link instance's placement. <c>null</c> when the host view has no section box or
    /// the placement cannot be read.
    /// </summary>
    static Outline? BoundsInLink(View hostView, Element linkInstance)
    {
        var sectionBox = SectionBoxOf(hostView);
        if (sectionBox is null || linkInstance is not Instance instance)
        {
            // A non-instance element has no placement to invert, so the host box is returned
            // unmapped, in host coordinates.
            return sectionBox;
        }

        try
        {
            // Inverting the link's placement maps host-model points into the link's own
            // coordinates, where its collectors look.
            var toLink = instance.GetTransform().Inverse;
            return OutlineOf(sectionBox.MinimumPoint, sectionBox.MaximumPoint, toLink);
        }
        catch (ApplicationException)
        {
            return null;
        }
    }

    /// <summary>
    /// Whether a view draws model elements at all - not a template, a schedule, a sheet or a legend.
    /// </summary>
    public static bool CanScanView(View? view)
    {
        if (view is null)
        {
            return false;
        }

        if (view.IsTemplate)
        {
            return false;
        }

        if (view is TableView || view is ViewSheet)
        {
            return false;
        }

        // Views that are not templates, schedules, sheets or legends are accepted here, whatever
        // their type.
        return view.ViewType != ViewType.Legend;
    }

    /// <summary>
    /// Why a view cannot be scanned, for a view <see cref="CanScanView"/> refused.
    /// </summary>
    public static string CaveatFor(View? view)
    {
        if (view is null)
        {
            return "There is no active view.";
        }

        if (view.IsTemplate)
        {
            return "The active view is a view template, which draws no model elements.";
        }

        if (view is TableView)
        {
            return "The active view is a schedule, which draws no model elements.";
        }

        if (view is ViewSheet)
        {
            return "The active view is a sheet. Activate a view on it, or scan the whole model.";
        }

        // The fallback is only right for a view CanScanView refused; given a scannable view it
        // would still say legend.
        return "The active view is a legend, which draws no model elements.";
    }

    /// <summary>
    /// Whether the host view stops a link being drawn at all - the instance hidden in the view, or its
    /// category switched off there.
    /// </summary>
    static bool IsLinkHidden(View view, Element linkInstance)
    {
        try
        {
            if (linkInstance.IsHidden(view))
            {
                return true;
            }

            var category = linkInstance.Category;
            return category is not null && view.GetCategoryHidden(category.Id);
        }
        catch (ApplicationException)
        {
            // If hiding cannot be read, the link is treated as shown, so it is read rather than
            // silently skipped.
            return false;
        }
    }

    /// <summary>
    /// The view of a linked model Revit would display <paramref name="linkInstance"/> through, from the
    /// host's own settings for that link. Null when the host view does not display it by a linked view.
    /// </summary>
    static ElementId? LinkedViewOf(View view, Element linkInstance)
    {
        try
        {
            var overrides = view.GetLinkOverrides(linkInstance.Id);
            return overrides is not null && overrides.LinkVisibilityType == LinkVisibility.ByLinkView
                ? overrides.LinkedViewId
                : null;
        }
        catch (ApplicationException)
        {
            return null;
        }
    }

    // The document's workset table, or null when it is not workshared or the table cannot be read.
    static WorksetTable? WorksetsOf(Document? document)
    {
        if (document is null || !document.IsWorkshared)
        {
            return null;
        }

        try
        {
            return document.GetWorksetTable();
        }
        catch (ApplicationException)
        {
            return null;
        }
    }

    static string Name(Element element)
    {
        try
        {
            return element.Name ?? "a linked model";
        }
        catch (ApplicationException)
        {
            return "a linked model";
        }
    }
}
