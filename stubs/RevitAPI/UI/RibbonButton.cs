// A plain stand-in for Revit's API (Autodesk.Revit.UI.RibbonButton): only the members the add-in calls.
using System.Windows.Media;

namespace Autodesk.Revit.UI;

/// <summary>
/// A button on the ribbon, with its icons. The icons are WPF images, as in Revit, but they are kept in fields typed
/// object, so loading this type never loads WPF (which does not run here).
/// </summary>
public abstract class RibbonButton : RibbonItem
{
    private object? _image;
    private object? _largeImage;

    internal RibbonButton(RibbonItemData data)
        : base(data)
    {
    }

    /// <summary>The 16-pixel icon.</summary>
    public ImageSource? Image
    {
        get => (ImageSource?)_image;
        set => _image = value;
    }

    /// <summary>The 32-pixel icon.</summary>
    public ImageSource? LargeImage
    {
        get => (ImageSource?)_largeImage;
        set => _largeImage = value;
    }
}
