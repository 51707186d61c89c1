using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BWICCompliance.Revit.Commands;

/// <summary>
/// Greys a command out unless a project is open.
///
/// This is only how the button looks. Every command also checks for a document, because
/// a button can be reached other ways.
/// </summary>
public sealed class RequiresOpenDocument : IExternalCommandAvailability
{
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        => applicationData?.ActiveUIDocument?.Document is not null;
}
