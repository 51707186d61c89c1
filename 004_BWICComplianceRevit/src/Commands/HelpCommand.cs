using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Revit.Commands;

/// <summary>
/// Help home page: workflow, status words, caveats, support.
///
/// It runs without a licence.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public sealed class HelpCommand : BwicCommandBase
{
    protected override string CommandName => "Help";

    /// <summary>
    /// Help stays reachable with no or an expired licence, so the user can find out how to get one.
    /// </summary>
    protected override bool RunsWithoutLicence => true;

    protected override Result ExecuteCore(ExternalCommandData commandData, IServiceProvider services, IAppLogger logger)
    {
        // It opens over Revit's main window, using that window handle as its owner.
        HelpWindowHost.Show(services, commandData.Application.MainWindowHandle);
        logger.Info("Help shown.");
        return Result.Succeeded;
    }
}
