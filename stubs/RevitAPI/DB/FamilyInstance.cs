// A plain stand-in for Revit's API (Autodesk.Revit.DB.FamilyInstance): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A placed family: an opening, a fitting, a piece of equipment.</summary>
public class FamilyInstance : Instance
{
    internal FamilyInstance(Document document, ElementId id, string uniqueId, string name, FamilySymbol symbol)
        : base(document, id, uniqueId, name)
    {
        Symbol = symbol;
    }

    /// <summary>The family type of the instance.</summary>
    public FamilySymbol Symbol { get; }

    /// <summary>The element the instance is hosted by, or null.</summary>
    public Element? Host { get; internal set; }

    /// <summary>The instance's MEP connectors, or null when it has none.</summary>
    public MEPModel? MEPModel { get; internal set; }
}
