// A plain stand-in for Revit's API (Autodesk.Revit.DB.TableView): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A schedule, which draws no model elements.</summary>
public class TableView : View
{
    internal TableView(Document document, ElementId id, string uniqueId, string name, bool isTemplate)
        : base(document, id, uniqueId, name, ViewType.Schedule, isTemplate)
    {
    }
}
