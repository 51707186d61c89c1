using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BWICCompliance.Revit.Commands;

/// <summary>
/// Keeps a command available with no document open, which Revit's default for a button
/// without an availability class does not.
/// </summary>
public sealed class AvailableWithoutDocument : IExternalCommandAvailability
{
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories) => true;
}
