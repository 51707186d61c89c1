// A plain stand-in for Revit's API (Autodesk.Revit.DB.Events.DocumentClosedEventArgs): only the members the add-in calls.
using System;

namespace Autodesk.Revit.DB.Events;

/// <summary>Says a document was closed.</summary>
public class DocumentClosedEventArgs : EventArgs
{
    internal DocumentClosedEventArgs()
    {
    }
}
