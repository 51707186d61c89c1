// A plain stand-in for Revit's API (Autodesk.Revit.UI.Selection.Selection): only the members the add-in calls.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection;

/// <summary>The elements selected in a document, kept in memory for the session.</summary>
public class Selection
{
    private readonly Document _document;
    private readonly List<ElementId> _ids = new();

    internal Selection(Document document)
    {
        _document = document;
    }

    /// <summary>
    /// Replaces the selection with the elements <paramref name="elementIds"/>. Revit refuses an id that is not an
    /// element of the document, and then leaves the selection as it was.
    /// </summary>
    public void SetElementIds(ICollection<ElementId> elementIds)
    {
        if (elementIds is null)
        {
            throw new ArgumentNullException(nameof(elementIds));
        }
        var chosen = new List<ElementId>();
        foreach (var id in elementIds)
        {
            if (id is null || _document.GetElement(id) is null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException(
                    $"Element {id?.ToString() ?? "(null)"} is not in the document '{_document.Title}', so it cannot be selected.");
            }
            if (!chosen.Contains(id))
            {
                chosen.Add(id);
            }
        }
        _ids.Clear();
        _ids.AddRange(chosen);
    }

    /// <summary>The ids of the selected elements, in the order they were set.</summary>
    public ICollection<ElementId> GetElementIds() => new List<ElementId>(_ids);
}
