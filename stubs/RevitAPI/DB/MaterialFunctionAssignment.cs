// A plain stand-in for Revit's API (Autodesk.Revit.DB.MaterialFunctionAssignment): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>What a layer of a host does.</summary>
public enum MaterialFunctionAssignment
{
    None = 0,
    Structure = 1,
    Substrate = 2,
    Insulation = 3,
    Finish1 = 4,
    Finish2 = 5,
    Membrane = 100,
    StructuralDeck = 200,
}
