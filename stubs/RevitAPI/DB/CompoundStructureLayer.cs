// A plain stand-in for Revit's API (Autodesk.Revit.DB.CompoundStructureLayer): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>One layer of a host type: what it does, its material and its width (feet).</summary>
public class CompoundStructureLayer
{
    internal CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
    {
        Width = width;
        Function = function;
        MaterialId = materialId;
    }

    /// <summary>The layer's width, in feet.</summary>
    public double Width { get; }

    /// <summary>What the layer does.</summary>
    public MaterialFunctionAssignment Function { get; }

    /// <summary>The layer's material, or the invalid id.</summary>
    public ElementId MaterialId { get; }
}
