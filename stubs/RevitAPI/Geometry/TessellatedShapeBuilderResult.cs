// A plain stand-in for Revit's API (Autodesk.Revit.DB.TessellatedShapeBuilderResult): only the members the add-in calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>What a <see cref="TessellatedShapeBuilder"/> built.</summary>
public class TessellatedShapeBuilderResult
{
    private readonly List<GeometryObject> _objects;

    internal TessellatedShapeBuilderResult(List<GeometryObject> objects)
    {
        _objects = objects;
    }

    /// <summary>True when anything was built.</summary>
    public bool AreObjectsAvailable => _objects.Count > 0;

    /// <summary>The solids and meshes built.</summary>
    public IList<GeometryObject> GetGeometricalObjects() => new List<GeometryObject>(_objects);
}
