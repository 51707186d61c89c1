// A plain stand-in for Revit's API (Autodesk.Revit.DB.View): only the members the add-in calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>
/// A view of a document. It draws every model element except those it hides (by element or by category);
/// templates, schedules, sheets and legends draw none.
/// </summary>
public class View : Element
{
    private readonly HashSet<long> _hiddenElements = new();
    private readonly HashSet<long> _hiddenCategories = new();
    private readonly Dictionary<long, RevitLinkGraphicsSettings> _linkOverrides = new();

    internal View(Document document, ElementId id, string uniqueId, string name, ViewType viewType, bool isTemplate)
        : base(document, id, uniqueId, name)
    {
        ViewType = viewType;
        IsTemplate = isTemplate;
    }

    /// <summary>Whether the view is a template, which draws nothing.</summary>
    public bool IsTemplate { get; }

    /// <summary>The kind of view.</summary>
    public ViewType ViewType { get; }

    /// <summary>Whether the view hides the category with id <paramref name="categoryId"/>.</summary>
    public bool GetCategoryHidden(ElementId categoryId) => categoryId is not null && _hiddenCategories.Contains(categoryId.Value);

    /// <summary>How the view displays the link instance <paramref name="linkId"/>; as the host view shows it unless set otherwise.</summary>
    public RevitLinkGraphicsSettings GetLinkOverrides(ElementId linkId) =>
        linkId is not null && _linkOverrides.TryGetValue(linkId.Value, out var settings)
            ? settings
            : new RevitLinkGraphicsSettings(LinkVisibility.ByHostView, ElementId.InvalidElementId);

    /// <summary>Whether the view draws model elements at all.</summary>
    internal bool DrawsModel => !IsTemplate && this is not TableView && this is not ViewSheet && ViewType != ViewType.Legend;

    /// <summary>Whether the view draws <paramref name="element"/>: a model element (an instance with a category) it does not hide.</summary>
    internal bool Draws(Element element) =>
        DrawsModel
        && element is not ElementType && element is not View
        && element.Category is not null
        && !HidesElement(element.Id)
        && !GetCategoryHidden(element.Category.Id);

    internal bool HidesElement(ElementId id) => id is not null && _hiddenElements.Contains(id.Value);

    internal void HideElement(ElementId id) => _hiddenElements.Add(id.Value);

    internal void HideCategory(BuiltInCategory category) => _hiddenCategories.Add((long)category);

    internal void SetLinkOverrides(ElementId linkId, RevitLinkGraphicsSettings settings) => _linkOverrides[linkId.Value] = settings;
}
