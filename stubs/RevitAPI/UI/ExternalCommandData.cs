// A plain stand-in for Revit's API (Autodesk.Revit.UI.ExternalCommandData): only the members the add-in calls.
using System;

namespace Autodesk.Revit.UI;

/// <summary>What Revit hands an external command when a button is pressed.</summary>
public class ExternalCommandData
{
    /// <summary>The data for a command run in <paramref name="application"/>.</summary>
    public ExternalCommandData(UIApplication application)
    {
        Application = application ?? throw new ArgumentNullException(nameof(application));
    }

    /// <summary>The application the command runs in.</summary>
    public UIApplication Application { get; }
}
