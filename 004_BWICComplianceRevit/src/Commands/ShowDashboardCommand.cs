using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.Revit.Application;
using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands;

/// <summary>
/// Opens the Compliance Dashboard over the results Scan Model stored for this document. This command never scans: whether
/// anything was cached is decided here rather than inside the window, because the window's constructor cannot show a
/// dialog until it is displayed.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public sealed class ShowDashboardCommand : BwicCommandBase
{
    protected override string CommandName => "Compliance Dashboard";

    protected override Result ExecuteCore(ExternalCommandData commandData, IServiceProvider services, IAppLogger logger)
    {
        var session = services.GetRequiredService<IRevitSession>();

        var projectId = session.ActiveDocumentGuid;
        if (string.IsNullOrWhiteSpace(projectId))
        {
            TaskDialog.Show("BWIC Compliance", "No document is open.");
            return Result.Cancelled;
        }

        var cache = services.GetRequiredService<ComplianceRunCache>();
        // An empty cache is reported here and the window is never opened; the window cannot show
        // this dialog from its constructor.
        if (!cache.TryGet(projectId, out var run))
        {
            new TaskDialog("BWIC Compliance — Compliance Dashboard")
            {
                MainInstruction = "Nothing has been assessed yet.",
                MainContent =
                    "Run Scan Model. It assesses the openings it finds and the results appear here — this window shows what " +
                    "that run produced and never assesses anything itself, so what you see is always what the check reported."
            }.Show();
            return Result.Cancelled;
        }

        DashboardWindowHost.Show(services, run, LibraryWindowHost.MainWindowHandle(commandData.Application));
        logger.Info($"Dashboard opened for {run.Assessed.Count} assessed opening(s).");
        return Result.Succeeded;
    }
}
