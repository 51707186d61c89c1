// A plain stand-in for Revit's API (Autodesk.Revit.DB.Mechanical.FlexDuct): only the members the add-in calls.
namespace Autodesk.Revit.DB.Mechanical;

/// <summary>A flexible duct.</summary>
public class FlexDuct : MEPCurve
{
    internal FlexDuct(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }
}
