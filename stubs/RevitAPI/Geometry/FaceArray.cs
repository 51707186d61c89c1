// A plain stand-in for Revit's API (Autodesk.Revit.DB.FaceArray): only the members the add-in calls.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>The faces of a solid, enumerated as objects.</summary>
public class FaceArray : IEnumerable
{
    private readonly List<Face> _faces = new();

    /// <summary>How many faces there are.</summary>
    public int Size => _faces.Count;

    internal void Append(Face face) => _faces.Add(face);

    public IEnumerator GetEnumerator() => _faces.GetEnumerator();
}
