// A plain stand-in for Revit's API (Autodesk.Revit.DB.RevitLinkInstance): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A placement of a linked model in a host document.</summary>
public class RevitLinkInstance : Instance
{
    internal RevitLinkInstance(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }

    /// <summary>The linked document, loaded with the host; null when the link is not loaded.</summary>
    internal Document? LinkDocument { get; set; }

    /// <summary>The linked document, or null when the link is not loaded. Nothing is opened here.</summary>
    public Document? GetLinkDocument() => LinkDocument;
}
