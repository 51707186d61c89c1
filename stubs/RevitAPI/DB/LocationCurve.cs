// A plain stand-in for Revit's API (Autodesk.Revit.DB.LocationCurve): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>An element placed along a curve: a wall's location line, a pipe's centre line.</summary>
public class LocationCurve : Location
{
    internal LocationCurve(Curve curve)
    {
        Curve = curve;
    }

    /// <summary>The curve, in model coordinates (feet).</summary>
    public Curve Curve { get; }
}
