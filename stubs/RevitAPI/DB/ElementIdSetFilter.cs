// A plain stand-in for Revit's API (Autodesk.Revit.DB.ElementIdSetFilter): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>Passes the elements whose ids are given.</summary>
public class ElementIdSetFilter : ElementFilter
{
    private readonly HashSet<long> _ids = new();

    /// <summary>A filter for the ids in <paramref name="ids"/>.</summary>
    public ElementIdSetFilter(ICollection<ElementId> ids)
    {
        if (ids is null)
        {
            throw new ArgumentNullException(nameof(ids));
        }
        foreach (var id in ids)
        {
            _ids.Add(id.Value);
        }
    }

    internal override bool Passes(Element element) => _ids.Contains(element.Id.Value);
}
