// A plain stand-in for Revit's API (Autodesk.Revit.DB.ViewSheet): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A sheet, which draws no model elements itself.</summary>
public class ViewSheet : View
{
    internal ViewSheet(Document document, ElementId id, string uniqueId, string name, bool isTemplate)
        : base(document, id, uniqueId, name, ViewType.DrawingSheet, isTemplate)
    {
    }
}
