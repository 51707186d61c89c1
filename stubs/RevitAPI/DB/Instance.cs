// A plain stand-in for Revit's API (Autodesk.Revit.DB.Instance): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>An element placed in the model by a transform (a family instance, a link).</summary>
public abstract class Instance : Element
{
    internal Instance(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }

    /// <summary>Where the instance is placed.</summary>
    internal Transform Placement { get; set; } = Transform.Identity;

    /// <summary>The instance's placement.</summary>
    public Transform GetTransform() => Placements.Copy(Placement);

    /// <summary>The instance's whole placement (nothing adds to it here).</summary>
    public Transform GetTotalTransform() => Placements.Copy(Placement);
}
