// A plain stand-in for Revit's API (Autodesk.Revit.DB.BoundingBoxXYZ): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>An axis-aligned box in its own coordinates, placed in the model by <see cref="Transform"/>.</summary>
public class BoundingBoxXYZ
{
    /// <summary>An empty box at the origin with the identity transform.</summary>
    public BoundingBoxXYZ()
    {
    }

    /// <summary>The lowest corner, in the box's own coordinates.</summary>
    public XYZ Min { get; set; } = XYZ.Zero;

    /// <summary>The highest corner, in the box's own coordinates.</summary>
    public XYZ Max { get; set; } = XYZ.Zero;

    /// <summary>Places the box's own coordinates in the model.</summary>
    public Transform Transform { get; set; } = Transform.Identity;
}
