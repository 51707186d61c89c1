// A plain stand-in for Revit's API (Autodesk.Revit.DB.GeometryObject): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>Any piece of geometry: a solid, an instance, a face, an edge, a mesh or a curve.</summary>
public abstract class GeometryObject
{
}
