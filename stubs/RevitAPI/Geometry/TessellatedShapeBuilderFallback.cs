// A plain stand-in for Revit's API (Autodesk.Revit.DB.TessellatedShapeBuilderFallback): only the values the add-in uses.
namespace Autodesk.Revit.DB;

/// <summary>What a <see cref="TessellatedShapeBuilder"/> gives back when the faces do not close into a solid.</summary>
public enum TessellatedShapeBuilderFallback
{
    /// <summary>A mesh of the faces.</summary>
    Mesh = 0,

    /// <summary>Nothing: the build gives back no objects.</summary>
    Abort = 1,
}
