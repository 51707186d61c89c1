// A plain stand-in for Revit's API (Autodesk.Revit.DB.RevitLinkGraphicsSettings): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>How a host view displays one link.</summary>
public class RevitLinkGraphicsSettings
{
    internal RevitLinkGraphicsSettings(LinkVisibility visibility, ElementId linkedViewId)
    {
        LinkVisibilityType = visibility;
        LinkedViewId = linkedViewId;
    }

    /// <summary>Whether the link is shown as the host view shows it, or through a view of the linked model.</summary>
    public LinkVisibility LinkVisibilityType { get; }

    /// <summary>The linked model's view it is shown through, or the invalid id.</summary>
    public ElementId LinkedViewId { get; }
}
