// A plain stand-in for Revit's API (Autodesk.Revit.UI.RibbonPanel): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.UI;

/// <summary>A panel of a ribbon tab. It records the items it is given, in order, for the host to read back.</summary>
public class RibbonPanel
{
    private readonly List<RibbonItem> _items = new();

    internal RibbonPanel(string name)
    {
        Name = name;
    }

    /// <summary>The panel's name, shown under it.</summary>
    public string Name { get; }

    /// <summary>
    /// Adds an item made from <paramref name="itemData"/>. The ribbon is text-only, so this is a plain
    /// <see cref="RibbonItem"/> (no icon can be set on it). A name already used in the panel is refused.
    /// </summary>
    public RibbonItem AddItem(RibbonItemData itemData)
    {
        if (itemData is null)
        {
            throw new ArgumentNullException(nameof(itemData));
        }
        foreach (var held in _items)
        {
            if (held.Data is not null && string.Equals(held.Data.Name, itemData.Name, StringComparison.Ordinal))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException(
                    $"The panel '{Name}' already has an item called '{itemData.Name}'.");
            }
        }
        var item = new RibbonItem(itemData);
        _items.Add(item);
        return item;
    }

    /// <summary>Adds a separator after the items added so far.</summary>
    public void AddSeparator() => _items.Add(new RibbonItem(null));

    /// <summary>The items and separators of the panel, in the order they were added.</summary>
    public IList<RibbonItem> GetItems() => new List<RibbonItem>(_items);
}
