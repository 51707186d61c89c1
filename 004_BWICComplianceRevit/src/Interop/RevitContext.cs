using System;
using BWICCompliance.Core.Ports.Revit;

namespace BWICCompliance.Revit.Interop;

/// <summary>
/// The live <see cref="IRevitContext"/> handed to work running on Revit's thread.
///
/// NOT a stable object: Revit recreates <see cref="UIDocument"/> and
/// <see cref="Document"/> wrappers freely, so every member is a live read.
/// Nothing async may keep a reference to one of these, or anything derived from
/// a document, past the current work item.
/// </summary>
internal sealed class RevitContext : IRevitContext
{
    /// <summary>
    /// Holds only the application; documents and views are looked up again on every read.
    /// </summary>
    public RevitContext(Autodesk.Revit.UI.UIApplication application)
    {
        Application = application ?? throw new ArgumentNullException(nameof(application));
    }

    public Autodesk.Revit.UI.UIApplication Application { get; }

    /// <summary>
    /// Each member reads the active document afresh, so two reads either side of a document switch
    /// can describe different documents.
    /// </summary>
    public Autodesk.Revit.UI.UIDocument UiDocument => Application.ActiveUIDocument;

    /// <summary>
    /// Null when no document is open; callers must check before use.
    /// </summary>
    public Autodesk.Revit.DB.Document Document => Application.ActiveUIDocument?.Document;

    public Autodesk.Revit.DB.View ActiveView => Application.ActiveUIDocument?.Document?.ActiveView;

    public string RevitVersion => Application.Application.VersionNumber;
}
