// A plain stand-in for Revit's API (Autodesk.Revit.UI.ExternalEventRequest): only the members the add-in calls.
namespace Autodesk.Revit.UI;

/// <summary>What became of a raise of an <see cref="ExternalEvent"/>.</summary>
public enum ExternalEventRequest
{
    /// <summary>The event is queued and its handler runs when Revit is next idle.</summary>
    Accepted = 0,

    /// <summary>The event was already queued; its handler still runs once.</summary>
    Pending = 1,

    /// <summary>The event has been disposed, so nothing is queued.</summary>
    Denied = 2,
}
