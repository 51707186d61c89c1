// A plain stand-in for Revit's API (Autodesk.Revit.UI.RibbonItemData): only the members the add-in calls.
using System;

namespace Autodesk.Revit.UI;

/// <summary>What a ribbon item is made from: its name, caption and tooltips.</summary>
public abstract class RibbonItemData
{
    internal RibbonItemData(string name, string text)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("A ribbon item needs a name.", nameof(name));
        }
        Name = name;
        Text = text ?? string.Empty;
    }

    /// <summary>The item's name, unique within its panel.</summary>
    public string Name { get; }

    /// <summary>The caption shown on the ribbon ("\n" breaks the line).</summary>
    public string Text { get; set; }

    /// <summary>The short tooltip.</summary>
    public string ToolTip { get; set; } = string.Empty;

    /// <summary>The longer text shown when the tooltip stays open.</summary>
    public string LongDescription { get; set; } = string.Empty;
}
