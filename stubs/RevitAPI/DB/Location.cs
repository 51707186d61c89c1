// A plain stand-in for Revit's API (Autodesk.Revit.DB.Location): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>Where an element is placed: a <see cref="LocationPoint"/> or a <see cref="LocationCurve"/>.</summary>
public abstract class Location
{
    internal Location()
    {
    }
}
