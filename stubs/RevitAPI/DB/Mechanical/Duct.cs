// A plain stand-in for Revit's API (Autodesk.Revit.DB.Mechanical.Duct): only the members the add-in calls.
namespace Autodesk.Revit.DB.Mechanical;

/// <summary>A duct.</summary>
public class Duct : MEPCurve
{
    internal Duct(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }
}
