// A plain stand-in for Revit's API (Autodesk.Revit.DB.ViewDetailLevel): only the values the add-in uses.
namespace Autodesk.Revit.DB;

/// <summary>How much detail a view or a geometry request draws.</summary>
public enum ViewDetailLevel
{
    Medium = 2,
    Fine = 3,
}
