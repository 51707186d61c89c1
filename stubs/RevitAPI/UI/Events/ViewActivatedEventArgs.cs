// A plain stand-in for Revit's API (Autodesk.Revit.UI.Events.ViewActivatedEventArgs): only the members the add-in calls.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events;

/// <summary>Says which document's view has just become the active one.</summary>
public class ViewActivatedEventArgs : EventArgs
{
    internal ViewActivatedEventArgs(Document document)
    {
        Document = document;
    }

    /// <summary>The document of the view now active.</summary>
    public Document Document { get; }
}
