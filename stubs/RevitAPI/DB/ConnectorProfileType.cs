// A plain stand-in for Revit's API (Autodesk.Revit.DB.ConnectorProfileType): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>The shape of a connector's section.</summary>
public enum ConnectorProfileType
{
    Round = 0,
    Rectangular = 1,
}
