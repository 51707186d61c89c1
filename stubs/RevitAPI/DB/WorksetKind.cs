// A plain stand-in for Revit's API (Autodesk.Revit.DB.WorksetKind): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>What a workset holds: user worksets hold model elements; other worksets are Revit's own.</summary>
public enum WorksetKind
{
    OtherWorkset = 0,
    UserWorkset = 1,
}
