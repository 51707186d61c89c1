// A plain stand-in for Revit's API (Autodesk.Revit.UI.UIView): only the members the add-in calls.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI;

/// <summary>An open view window. Nothing is drawn here: the window records the rectangle it was last zoomed to.</summary>
public class UIView
{
    private readonly List<XYZ> _zoomCorners = new();

    internal UIView(View view)
    {
        ViewId = view.Id;
    }

    /// <summary>The id of the view shown in the window.</summary>
    public ElementId ViewId { get; }

    /// <summary>Zooms and centres the window on the rectangle with corners <paramref name="viewCorner1"/> and <paramref name="viewCorner2"/>.</summary>
    public void ZoomAndCenterRectangle(XYZ viewCorner1, XYZ viewCorner2)
    {
        if (viewCorner1 is null)
        {
            throw new ArgumentNullException(nameof(viewCorner1));
        }
        if (viewCorner2 is null)
        {
            throw new ArgumentNullException(nameof(viewCorner2));
        }
        _zoomCorners.Clear();
        _zoomCorners.Add(viewCorner1);
        _zoomCorners.Add(viewCorner2);
    }

    /// <summary>The two corners of the rectangle the window was last zoomed to; empty until it is zoomed.</summary>
    public IList<XYZ> GetZoomCorners() => new List<XYZ>(_zoomCorners);
}
