using System;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Revit.Interop;

/// <summary>
/// The Revit session: tracks the active document as the user switches views and documents.
///
/// When the user switches from one model to another, the document changes and this class
/// forwards that event to its subscribers.
/// </summary>
internal sealed class RevitSession : IRevitSession, IDisposable
{
    private readonly UIControlledApplication _controlledApplication;
    private readonly IAppLogger _logger;
    private Autodesk.Revit.DB.Document? _activeDocument;
    private bool _disposed;

    public RevitSession(UIControlledApplication controlledApplication, IAppLogger logger)
    {
        // Both dependencies are required; a null argument fails at construction rather than at the
        // first event.
        _controlledApplication = controlledApplication ?? throw new ArgumentNullException(nameof(controlledApplication));
        // The logger is scoped to this class, so every message it writes carries the class name.
        _logger = logger?.ForScope(nameof(RevitSession)) ?? throw new ArgumentNullException(nameof(logger));

        RevitVersion = controlledApplication.ControlledApplication.VersionNumber;

        // Track which document is in front as the user switches views and documents.
        controlledApplication.ViewActivated            += OnViewActivated;
        controlledApplication.ControlledApplication.DocumentOpened += OnDocumentOpened;
        controlledApplication.ControlledApplication.DocumentClosed += OnDocumentClosed;
    }

    public event EventHandler? ActiveDocumentChanged;
    public event EventHandler? DocumentClosed;

    /// <summary>
    /// A document that Revit has closed or invalidated counts as not open, even while the field
    /// still holds it.
    /// </summary>
    public bool IsDocumentOpen => _activeDocument != null && _activeDocument.IsValidObject;
    public string? ActiveDocumentTitle => IsDocumentOpen ? _activeDocument!.Title : null;
    public string? ActiveDocumentPath  => IsDocumentOpen ? _activeDocument!.PathName : null;
    public string RevitVersion { get; }
    public bool IsWorkshared => IsDocumentOpen && _activeDocument!.IsWorkshared;

    public string? ActiveDocumentGuid
    {
        get
        {
            // Every key path below needs a live document, so a closed or invalid one yields null.
            if (!IsDocumentOpen) return null;
            var document = _activeDocument!;

            // A cloud (BIM 360 / ACC) model has a stable GUID.
            try
            {
                if (document.IsModelInCloud)
                {
                    var cloud = document.GetCloudModelPath();
                    // A cloud model's key is its model GUID, which does not depend on the local
                    // path.
                    return cloud.GetModelGUID().ToString();
                }
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException exception)
            {
                // A failed cloud lookup is logged at debug level only and falls through to the
                // path or title key.
                _logger.Debug($"Could not read a cloud model GUID: {exception.Message}");
            }

            // Otherwise fall back to the local path (or title, untitled) as a reasonable key.
            return string.IsNullOrEmpty(document.PathName) ? document.Title : document.PathName;
        }
    }

    public void Dispose()
    {
        // Repeat calls are ignored, so handlers are never detached twice.
        if (_disposed) return;
        _disposed = true;

        // Unsubscribing stops Revit from calling back into a disposed session.
        _controlledApplication.ViewActivated            -= OnViewActivated;
        _controlledApplication.ControlledApplication.DocumentOpened -= OnDocumentOpened;
        _controlledApplication.ControlledApplication.DocumentClosed -= OnDocumentClosed;
    }

    private void OnViewActivated(object? sender, ViewActivatedEventArgs e)
    {
        SetActiveDocument(e.Document);
    }

    private void OnDocumentOpened(object? sender, DocumentOpenedEventArgs e)
    {
        SetActiveDocument(e.Document);
    }

    private void OnDocumentClosed(object? sender, DocumentClosedEventArgs e)
    {
        // Clear the active document before telling subscribers.
        _activeDocument = null;
        // DocumentClosed fires for any closed document, not only the active one, and always clears
        // the active document.
        _logger.Info("Document closed.");
        DocumentClosed?.Invoke(this, EventArgs.Empty);
    }

    private void SetActiveDocument(Autodesk.Revit.DB.Document? document)
    {
        // Switching views within the same model raises no change event; only a different document
        // instance counts.
        if (ReferenceEquals(_activeDocument, document)) return;

        _activeDocument = document;
        // A null document is logged as "(none)".
        _logger.Info($"Active document is now '{document?.Title ?? "(none)"}'.");
        ActiveDocumentChanged?.Invoke(this, EventArgs.Empty);
    }
}
