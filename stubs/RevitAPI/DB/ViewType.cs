// A plain stand-in for Revit's API (Autodesk.Revit.DB.ViewType): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>The kind of a view.</summary>
public enum ViewType
{
    Undefined = 0,
    FloorPlan = 1,
    CeilingPlan = 2,
    Elevation = 3,
    ThreeD = 4,
    Schedule = 5,
    DrawingSheet = 6,
    Legend = 11,
    Section = 117,
}
