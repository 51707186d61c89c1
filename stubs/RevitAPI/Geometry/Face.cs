// A plain stand-in for Revit's API (Autodesk.Revit.DB.Face): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A bounded surface of a solid.</summary>
public abstract class Face : GeometryObject
{
    /// <summary>The face as a triangle mesh.</summary>
    public abstract Mesh Triangulate();
}
