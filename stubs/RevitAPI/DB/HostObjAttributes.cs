// A plain stand-in for Revit's API (Autodesk.Revit.DB.HostObjAttributes): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>The type of a host (wall, floor, roof, ceiling), which holds its layers.</summary>
public class HostObjAttributes : ElementType
{
    private readonly CompoundStructure? _structure;

    internal HostObjAttributes(Document document, ElementId id, string uniqueId, string name, string familyName, CompoundStructure? structure)
        : base(document, id, uniqueId, name, familyName)
    {
        _structure = structure;
    }

    /// <summary>The layers of the type, or null when the model file gives none.</summary>
    public CompoundStructure? GetCompoundStructure() => _structure;
}
