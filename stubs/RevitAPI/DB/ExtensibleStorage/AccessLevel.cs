// A plain stand-in for Revit's API (Autodesk.Revit.DB.ExtensibleStorage.AccessLevel): only the members the add-in calls.
namespace Autodesk.Revit.DB.ExtensibleStorage;

/// <summary>Who may read or write the entities of a schema.</summary>
public enum AccessLevel
{
    Public = 1,
    Vendor = 2,
}
