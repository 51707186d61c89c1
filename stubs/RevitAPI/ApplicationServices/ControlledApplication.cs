// A plain stand-in for Revit's API (Autodesk.Revit.ApplicationServices.ControlledApplication): only the members the add-in calls.
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices;

/// <summary>The Revit session as an external application sees it at start-up: its version and document events.</summary>
public class ControlledApplication
{
    private readonly Application _application;

    internal ControlledApplication(Application application)
    {
        _application = application;
    }

    /// <summary>The Revit release, for example "2025".</summary>
    public string VersionNumber => _application.VersionNumber;

    /// <summary>Raised after a document has been opened.</summary>
    public event EventHandler<DocumentOpenedEventArgs>? DocumentOpened;

    /// <summary>Raised after a document has been closed.</summary>
    public event EventHandler<DocumentClosedEventArgs>? DocumentClosed;

    internal void RaiseDocumentOpened(Document document) =>
        DocumentOpened?.Invoke(_application, new DocumentOpenedEventArgs(document));

    internal void RaiseDocumentClosed() =>
        DocumentClosed?.Invoke(_application, new DocumentClosedEventArgs());
}
