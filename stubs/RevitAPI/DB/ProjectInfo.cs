// A plain stand-in for Revit's API (Autodesk.Revit.DB.ProjectInfo): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>The project information of a document.</summary>
public class ProjectInfo : Element
{
    internal ProjectInfo(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }
}
