// A plain stand-in for Revit's API (Autodesk.Revit.DB.TessellatedShapeBuilderTarget): only the values the add-in uses.
namespace Autodesk.Revit.DB;

/// <summary>What a <see cref="TessellatedShapeBuilder"/> tries to build.</summary>
public enum TessellatedShapeBuilderTarget
{
    /// <summary>A solid where the faces close, otherwise what the fallback allows.</summary>
    AnyGeometry = 0,

    /// <summary>Only a solid; where the faces do not close, what the fallback allows.</summary>
    Solid = 1,
}
