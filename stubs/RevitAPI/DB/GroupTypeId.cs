// A plain stand-in for Revit's API (Autodesk.Revit.DB.GroupTypeId): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>The groups parameters are shown under.</summary>
public static class GroupTypeId
{
    /// <summary>The "Data" group.</summary>
    public static ForgeTypeId Data { get; } = new("autodesk.parameter.group:data-1.0.0");
}
