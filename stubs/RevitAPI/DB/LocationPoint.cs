// A plain stand-in for Revit's API (Autodesk.Revit.DB.LocationPoint): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>An element placed at a point.</summary>
public class LocationPoint : Location
{
    internal LocationPoint(XYZ point)
    {
        Point = point;
    }

    /// <summary>The point, in model coordinates (feet).</summary>
    public XYZ Point { get; }
}
