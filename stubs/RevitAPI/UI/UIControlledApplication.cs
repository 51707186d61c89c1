// A plain stand-in for Revit's API (Autodesk.Revit.UI.UIControlledApplication): only the members the add-in calls.
using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI;

/// <summary>
/// The Revit session as an external application sees it at start-up and shut-down: where it builds its ribbon and
/// subscribes to events. The ribbon is text-only; the host reads back the tabs, panels and items it records.
/// </summary>
public class UIControlledApplication
{
    private readonly List<string> _tabs = new();
    private readonly Dictionary<string, List<RibbonPanel>> _panels = new(StringComparer.Ordinal);

    /// <summary>A session of Revit <paramref name="versionNumber"/> (for example "2025").</summary>
    public UIControlledApplication(string versionNumber)
    {
        Application = new Autodesk.Revit.ApplicationServices.Application(versionNumber);
    }

    /// <summary>The session; a host gives it to <see cref="UIApplication"/> to run commands in it.</summary>
    public Autodesk.Revit.ApplicationServices.Application Application { get; }

    /// <summary>The session's version and document events.</summary>
    public ControlledApplication ControlledApplication => Application.ControlledApplication;

    /// <summary>Raised when a view becomes the active one, including the first view of a document just opened.</summary>
    public event EventHandler<ViewActivatedEventArgs>? ViewActivated
    {
        add => Application.ViewActivated += value;
        remove => Application.ViewActivated -= value;
    }

    /// <summary>The ribbon tabs made so far, in order.</summary>
    public IReadOnlyList<string> RibbonTabs => _tabs;

    /// <summary>Adds a ribbon tab; Revit refuses a name already used.</summary>
    public void CreateRibbonTab(string tabName)
    {
        if (string.IsNullOrWhiteSpace(tabName))
        {
            throw new Autodesk.Revit.Exceptions.ArgumentException("A ribbon tab needs a name.");
        }
        if (_panels.ContainsKey(tabName))
        {
            throw new Autodesk.Revit.Exceptions.ArgumentException($"A ribbon tab called '{tabName}' already exists.");
        }
        _tabs.Add(tabName);
        _panels.Add(tabName, new List<RibbonPanel>());
    }

    /// <summary>Adds a panel to the tab <paramref name="tabName"/>; Revit refuses an unknown tab or a panel name already used there.</summary>
    public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
    {
        if (tabName is null || !_panels.TryGetValue(tabName, out var panels))
        {
            throw new Autodesk.Revit.Exceptions.ArgumentException($"There is no ribbon tab called '{tabName}'.");
        }
        if (string.IsNullOrWhiteSpace(panelName))
        {
            throw new Autodesk.Revit.Exceptions.ArgumentException("A ribbon panel needs a name.");
        }
        if (panels.Exists(panel => string.Equals(panel.Name, panelName, StringComparison.Ordinal)))
        {
            throw new Autodesk.Revit.Exceptions.ArgumentException($"The tab '{tabName}' already has a panel called '{panelName}'.");
        }
        var created = new RibbonPanel(panelName);
        panels.Add(created);
        return created;
    }

    /// <summary>The panels of the tab <paramref name="tabName"/>, in the order they were made.</summary>
    public List<RibbonPanel> GetRibbonPanels(string tabName)
    {
        if (tabName is null || !_panels.TryGetValue(tabName, out var panels))
        {
            throw new Autodesk.Revit.Exceptions.ArgumentException($"There is no ribbon tab called '{tabName}'.");
        }
        return new List<RibbonPanel>(panels);
    }
}
