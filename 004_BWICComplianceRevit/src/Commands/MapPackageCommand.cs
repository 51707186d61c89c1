/*
 * Opens the Map Package window for the active document once the base class has passed its
 * start-up, licence and consent checks. The window host takes the document's GUID and Revit's main
 * window, and returns either null or text saying why there is nothing to map.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands;

/// <summary>
/// Opens the Map Package window for the current document, or says why there is nothing to map yet.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public sealed class MapPackageCommand : BwicCommandBase
{
    protected override string CommandName => "Map Package";

    protected override Result ExecuteCore(ExternalCommandData commandData, IServiceProvider services, IAppLogger logger)
    {
        var session = services.GetRequiredService<IRevitSession>();
        var projectId = session.ActiveDocumentGuid;
        if (string.IsNullOrWhiteSpace(projectId))
        {
            TaskDialog.Show("BWIC Compliance", "No document is open.");
            return Result.Cancelled;
        }

        var problem = MapPackageWindowHost.Show(services, projectId, LibraryWindowHost.MainWindowHandle(commandData.Application));
        // A null return counts as success; any text becomes the dialog's content and the command
        // reports Cancelled, which the base class then logs and records as the usage result.
        if (problem is not null)
        {
            new TaskDialog("BWIC Compliance — Map Package")
            {
                MainInstruction = "There is nothing to map yet.",
                MainContent = problem
            }.Show();
            return Result.Cancelled;
        }

        return Result.Succeeded;
    }
}
