// A plain stand-in for Revit's API (Autodesk.Revit.DB.StorageType): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>How a parameter's value is stored.</summary>
public enum StorageType
{
    None = 0,
    Integer = 1,
    Double = 2,
    String = 3,
    ElementId = 4,
}
