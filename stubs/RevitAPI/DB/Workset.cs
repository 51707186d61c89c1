// A plain stand-in for Revit's API (Autodesk.Revit.DB.Workset): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A workset of a workshared document.</summary>
public class Workset
{
    internal Workset(WorksetId id, string name, WorksetKind kind, bool isOpen, bool isVisibleByDefault)
    {
        Id = id;
        Name = name;
        Kind = kind;
        IsOpen = isOpen;
        IsVisibleByDefault = isVisibleByDefault;
    }

    internal WorksetId Id { get; }

    /// <summary>The workset's name.</summary>
    public string Name { get; }

    /// <summary>What the workset holds.</summary>
    public WorksetKind Kind { get; }

    /// <summary>Whether the workset is open in this session.</summary>
    public bool IsOpen { get; }

    /// <summary>Whether views show the workset unless told otherwise.</summary>
    public bool IsVisibleByDefault { get; }
}
