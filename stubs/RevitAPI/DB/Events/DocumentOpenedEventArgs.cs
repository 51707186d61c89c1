// A plain stand-in for Revit's API (Autodesk.Revit.DB.Events.DocumentOpenedEventArgs): only the members the add-in calls.
using System;

namespace Autodesk.Revit.DB.Events;

/// <summary>Says which document was opened.</summary>
public class DocumentOpenedEventArgs : EventArgs
{
    internal DocumentOpenedEventArgs(Document document)
    {
        Document = document;
    }

    /// <summary>The document that was opened.</summary>
    public Document Document { get; }
}
