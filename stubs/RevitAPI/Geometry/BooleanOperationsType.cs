// A plain stand-in for Revit's API (Autodesk.Revit.DB.BooleanOperationsType): only the values the add-in uses.
namespace Autodesk.Revit.DB;

/// <summary>Which Boolean operation to run on two solids.</summary>
public enum BooleanOperationsType
{
    /// <summary>What is in the first solid and not in the second.</summary>
    Difference = 1,

    /// <summary>What is in both solids.</summary>
    Intersect = 2,
}
