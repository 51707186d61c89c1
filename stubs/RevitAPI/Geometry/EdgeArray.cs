// A plain stand-in for Revit's API (Autodesk.Revit.DB.EdgeArray): only the members the add-in calls.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>The edges of a solid, enumerated as objects.</summary>
public class EdgeArray : IEnumerable
{
    private readonly List<Edge> _edges = new();

    internal void Append(Edge edge) => _edges.Add(edge);

    public IEnumerator GetEnumerator() => _edges.GetEnumerator();
}
