// A plain stand-in for Revit's API (Autodesk.Revit.DB.RevitLinkType): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>The type of a link: one per linked file, named after it.</summary>
public class RevitLinkType : ElementType
{
    internal RevitLinkType(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name, "Linked Revit Model")
    {
    }
}
