// A plain stand-in for Revit's API (Autodesk.Revit.DB.View3D): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A 3D view, which may clip the model to a section box.</summary>
public class View3D : View
{
    private readonly BoundingBoxXYZ? _sectionBox;

    internal View3D(Document document, ElementId id, string uniqueId, string name, bool isTemplate, BoundingBoxXYZ? sectionBox)
        : base(document, id, uniqueId, name, ViewType.ThreeD, isTemplate)
    {
        _sectionBox = sectionBox;
    }

    /// <summary>Whether the view clips the model to its section box.</summary>
    public bool IsSectionBoxActive => _sectionBox is not null;

    /// <summary>The section box (a copy), or null when there is none.</summary>
    public BoundingBoxXYZ? GetSectionBox() =>
        _sectionBox is null ? null : new BoundingBoxXYZ { Min = _sectionBox.Min, Max = _sectionBox.Max, Transform = Placements.Copy(_sectionBox.Transform) };
}
