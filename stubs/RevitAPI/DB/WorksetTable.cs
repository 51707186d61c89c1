// A plain stand-in for Revit's API (Autodesk.Revit.DB.WorksetTable): only the members the add-in calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>The worksets of a document.</summary>
public class WorksetTable
{
    private readonly Dictionary<int, Workset> _worksets = new();

    internal WorksetTable()
    {
    }

    /// <summary>The workset with id <paramref name="id"/>, or null.</summary>
    public Workset? GetWorkset(WorksetId id) => id is not null && _worksets.TryGetValue(id.IntegerValue, out var workset) ? workset : null;

    internal IEnumerable<Workset> All => _worksets.Values;

    internal void Add(Workset workset) => _worksets.Add(workset.Id.IntegerValue, workset);
}
