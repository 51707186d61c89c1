// A plain stand-in for Revit's API (Autodesk.Revit.UI.RibbonItem): only the members the add-in calls.
namespace Autodesk.Revit.UI;

/// <summary>
/// An item on a ribbon panel. The ribbon here is text-only: an item records what it was made from
/// (<see cref="Data"/>), and a separator is recorded as an item with no data.
/// </summary>
public class RibbonItem
{
    internal RibbonItem(RibbonItemData? data)
    {
        Data = data;
    }

    /// <summary>What the item was made from; null for a separator.</summary>
    public RibbonItemData? Data { get; }

    /// <summary>Whether the item is a separator between groups of buttons.</summary>
    public bool IsSeparator => Data is null;
}
