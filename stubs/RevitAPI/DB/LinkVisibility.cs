// A plain stand-in for Revit's API (Autodesk.Revit.DB.LinkVisibility): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>How a view displays a linked model.</summary>
public enum LinkVisibility
{
    ByHostView = 0,
    ByLinkView = 1,
}
