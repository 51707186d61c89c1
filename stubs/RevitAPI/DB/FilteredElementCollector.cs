// A plain stand-in for Revit's API (Autodesk.Revit.DB.FilteredElementCollector): only the members the add-in calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>
/// The elements of a document (or those a view of it draws) that pass every filter added, in id order.
/// Filters are applied as the collector is enumerated.
/// </summary>
public class FilteredElementCollector : IEnumerable<Element>
{
    private readonly Document _document;
    private readonly View? _view;
    private readonly List<Func<Element, bool>> _filters = new();

    /// <summary>A collector over the whole document.</summary>
    public FilteredElementCollector(Document document)
    {
        _document = document ?? throw new ArgumentNullException(nameof(document));
    }

    /// <summary>A collector over the elements the view <paramref name="viewId"/> draws.</summary>
    public FilteredElementCollector(Document document, ElementId viewId)
        : this(document)
    {
        _view = document.GetElement(viewId) as View
            ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The document holds no view with this id.");
    }

    /// <summary>Keeps elements of the category.</summary>
    public FilteredElementCollector OfCategory(BuiltInCategory category)
    {
        var id = (long)category;
        _filters.Add(element => element.Category is not null && element.Category.Id.Value == id);
        return this;
    }

    /// <summary>Keeps elements of the class (or a class derived from it).</summary>
    public FilteredElementCollector OfClass(Type type)
    {
        if (type is null)
        {
            throw new ArgumentNullException(nameof(type));
        }
        _filters.Add(type.IsInstanceOfType);
        return this;
    }

    /// <summary>Keeps instances, leaving types out.</summary>
    public FilteredElementCollector WhereElementIsNotElementType()
    {
        _filters.Add(element => element is not ElementType);
        return this;
    }

    /// <summary>Keeps elements that pass <paramref name="filter"/>.</summary>
    public FilteredElementCollector WherePasses(ElementFilter filter)
    {
        if (filter is null)
        {
            throw new ArgumentNullException(nameof(filter));
        }
        _filters.Add(filter.Passes);
        return this;
    }

    /// <summary>The ids of the elements that pass.</summary>
    public ICollection<ElementId> ToElementIds()
    {
        var ids = new List<ElementId>();
        foreach (var element in this)
        {
            ids.Add(element.Id);
        }
        return ids;
    }

    public IEnumerator<Element> GetEnumerator()
    {
        foreach (var element in _document.Elements)
        {
            if (_view is not null && !_view.Draws(element))
            {
                continue;
            }
            if (_filters.TrueForAll(filter => filter(element)))
            {
                yield return element;
            }
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
