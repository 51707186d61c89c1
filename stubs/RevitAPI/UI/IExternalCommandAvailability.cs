// A plain stand-in for Revit's API (Autodesk.Revit.UI.IExternalCommandAvailability): only the members the add-in calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI;

/// <summary>Decides whether a ribbon button is enabled (named by PushButtonData.AvailabilityClassName).</summary>
public interface IExternalCommandAvailability
{
    /// <summary>Whether the command may run now; <paramref name="selectedCategories"/> are those of the selected elements.</summary>
    bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
}
