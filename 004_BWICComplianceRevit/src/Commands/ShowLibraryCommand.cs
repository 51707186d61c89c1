/*
 * Opens the Tested Details Library window, owned by Revit's main window, and reports success. Its
 * only gate of its own is the feature name, which the base class checks against the entitlement
 * service, when one is registered, before this body runs.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Revit.Application;

namespace BWICCompliance.Revit.Commands;

/// <summary>
/// Opens the Tested Details Library.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public sealed class ShowLibraryCommand : BwicCommandBase
{
    protected override string CommandName => "Tested Details Library";

    /// <summary>The library needs the tested-details feature.</summary>
    protected override string? RequiredFeature => "testedDetails";

    protected override Result ExecuteCore(ExternalCommandData commandData, IServiceProvider services, IAppLogger logger)
    {
        LibraryWindowHost.Show(services, LibraryWindowHost.MainWindowHandle(commandData.Application));
        return Result.Succeeded;
    }
}
