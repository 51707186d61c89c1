// A plain stand-in for Revit's API (Autodesk.Revit.UI.UIDocument): only the members the add-in calls.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI;

/// <summary>A document as open in the user interface: its selection and its view windows.</summary>
public class UIDocument
{
    private UIView? _activeWindow;

    /// <summary>The user-interface side of <paramref name="document"/>.</summary>
    public UIDocument(Document document)
    {
        Document = document ?? throw new ArgumentNullException(nameof(document));
        Selection = new Autodesk.Revit.UI.Selection.Selection(document);
    }

    /// <summary>The document.</summary>
    public Document Document { get; }

    /// <summary>The elements selected in the document.</summary>
    public Autodesk.Revit.UI.Selection.Selection Selection { get; }

    /// <summary>The open view windows: here only the window of the document's active view (none without one).</summary>
    public IList<UIView> GetOpenUIViews()
    {
        var active = Document.ActiveView;
        if (active is null)
        {
            return new List<UIView>();
        }
        if (_activeWindow is null || _activeWindow.ViewId != active.Id)
        {
            _activeWindow = new UIView(active);
        }
        return new List<UIView> { _activeWindow };
    }
}
