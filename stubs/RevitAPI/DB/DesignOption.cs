// A plain stand-in for Revit's API (Autodesk.Revit.DB.DesignOption): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A design option.</summary>
public class DesignOption : Element
{
    internal DesignOption(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }
}
