// A plain stand-in for Revit's API (Autodesk.Revit.DB.ElementMulticategoryFilter): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>Passes elements in any of the given categories.</summary>
public class ElementMulticategoryFilter : ElementFilter
{
    private readonly HashSet<long> _categories = new();

    /// <summary>A filter for the categories in <paramref name="categories"/>.</summary>
    public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories)
    {
        if (categories is null)
        {
            throw new ArgumentNullException(nameof(categories));
        }
        foreach (var category in categories)
        {
            _categories.Add((long)category);
        }
    }

    internal override bool Passes(Element element) => element.Category is not null && _categories.Contains(element.Category.Id.Value);
}
