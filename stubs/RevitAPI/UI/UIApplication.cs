// A plain stand-in for Revit's API (Autodesk.Revit.UI.UIApplication): only the members the add-in calls.
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI;

/// <summary>The Revit session as external commands and external events see it: the application and the active document.</summary>
public class UIApplication
{
    /// <summary>The user interface of the session <paramref name="application"/>, with no document open.</summary>
    public UIApplication(Autodesk.Revit.ApplicationServices.Application application)
    {
        Application = application ?? throw new ArgumentNullException(nameof(application));
    }

    /// <summary>The session.</summary>
    public Autodesk.Revit.ApplicationServices.Application Application { get; }

    /// <summary>The document in the active window; null when none is open.</summary>
    public UIDocument? ActiveUIDocument { get; private set; }

    /// <summary>The handle of Revit's main window, to own dialogs; zero here, where there is no window.</summary>
    public IntPtr MainWindowHandle => IntPtr.Zero;

    /// <summary>
    /// Opens the model file at <paramref name="fileName"/> (see <see cref="Document.Open"/>) and makes it the active
    /// document, raising DocumentOpened and then ViewActivated as Revit does.
    /// </summary>
    public UIDocument OpenAndActivateDocument(string fileName)
    {
        var document = Document.Open(fileName, Application);
        var uiDocument = new UIDocument(document);
        ActiveUIDocument = uiDocument;
        Application.ControlledApplication.RaiseDocumentOpened(document);
        Application.RaiseViewActivated(this, new ViewActivatedEventArgs(document));
        return uiDocument;
    }

    /// <summary>Closes the active document, if one is open, raising DocumentClosed.</summary>
    public void CloseActiveDocument()
    {
        if (ActiveUIDocument is null)
        {
            return;
        }
        ActiveUIDocument = null;
        Application.ControlledApplication.RaiseDocumentClosed();
    }
}
