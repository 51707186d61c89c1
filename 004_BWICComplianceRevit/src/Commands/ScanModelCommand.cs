using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Licensing;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Rules;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.Revit.Application;
using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands;

/// <summary>
/// Runs the BWIC assessment against the openings in the current document and caches the result, so the Compliance Dashboard
/// and its exports read that cache instead of scanning again. The user sets the scan up first and, while checks are
/// counted, confirms spending one.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public sealed class ScanModelCommand : BwicCommandBase
{
    protected override string CommandName => "Scan Model";

    protected override Result ExecuteCore(ExternalCommandData commandData, IServiceProvider services, IAppLogger logger)
    {
        var session = services.GetRequiredService<IRevitSession>();
        var scan = services.GetRequiredService<ModelScanService>();
        var cache = services.GetRequiredService<ScanResultCache>();

        var projectId = session.ActiveDocumentGuid;
        if (string.IsNullOrWhiteSpace(projectId))
        {
            TaskDialog.Show("BWIC Compliance", "No document is open.");
            return Result.Cancelled;
        }

        var entitlement = services.GetRequiredService<IEntitlementService>();
        var meteredUsage = services.GetRequiredService<MeteredUsage>();
        // A failure to read the project identity becomes a warning and a caveat rather than an
        // exception, so the scan can still be judged.
        var subject = LicenceSubject.ReadSafely(services.GetService<IProjectIdentityStore>(), w => logger.Warn(w));
        if (subject.Caveat is not null)
            logger.Warn(subject.Caveat);

        // This is an early check that costs nothing; the counted grant further down can still
        // refuse.
        var permission = entitlement.MayRunScan(subject.ProjectId);
        if (!permission.IsAllowed)
        {
            logger.Warn($"Scan refused: {permission.Cause}. {permission.Reason}");

            new TaskDialog("BWIC Compliance — Scan Model")
            {
                MainInstruction = "This scan is not available on the current licence.",
                MainContent = permission.Reason + "\n\n" + permission.NextStep
            }.Show();
            return Result.Cancelled;
        }

        // Scan Model is where the optional reference data is read, so its options come first. `null` is Cancel: no scan,
        // and no check spent.
        var settings = ScanSetupWindowHost.Ask(services, projectId, commandData.Application.MainWindowHandle);
        if (settings is null)
        {
            logger.Info("The user cancelled at the scan setup window.");
            return Result.Cancelled;
        }

        var remaining = entitlement.RemainingChecks();
        // A null count means checks are not metered, so no confirmation is asked for.
        if (remaining is { } left && !ConfirmScan(left))
        {
            logger.Info("The user chose not to spend a check.");
            return Result.Cancelled;
        }

        // The run is counted before the scan starts; a refusal here stops it.
        var grant = meteredUsage.ForScanAsync(subject.ProjectId).GetAwaiter().GetResult();
        if (!grant.IsGranted)
        {
            logger.Warn($"Scan refused: {grant.Permission.Cause}. {grant.Permission.Reason}");

            new TaskDialog("BWIC Compliance — Scan Model")
            {
                MainInstruction = grant.Permission.Cause == PermissionCause.NotConfirmed
                    ? "The licence server could not be reached."
                    : "This scan is not available on the current licence.",
                MainContent = grant.Permission.Reason + "\n\n" + grant.Permission.NextStep
            }.Show();
            return Result.Cancelled;
        }

        var progress = new BWICCompliance.Core.Platform.CollectingProgressReporter();
        ModelScanResult result;
        try
        {
            result = scan.ScanAsync(projectId, progress, settings).GetAwaiter().GetResult();
        }
        catch
        {
            // The check was counted before this ran; a scan that then fails must not cost the user one.
            meteredUsage.ReleaseAsync(grant).GetAwaiter().GetResult();
            // Only the failure path releases the grant; a scan that succeeds keeps the check spent
            // even if assessment or display fails later.
            throw;
        }

        // The raw scan result is cached whether or not the compliance check below runs.
        cache.Store(projectId, result);

        var assessed = ComplianceCheckRunner.Run(services, result, logger);
        // When assessment produces no run, the dashboard cache keeps whatever it held before, and
        // the scan window still opens.
        if (assessed.Run is not null)
        {
            // Stored before the dashboard is refreshed, and under the same project GUID the scan cached it under, so the
            // dashboard can never open on a different document's set.
            services.GetRequiredService<ComplianceRunCache>()
                .Store(projectId, assessed.Run.Assessed, assessed.Run.Names, assessed.Run.Context, assessed.Run.StoredUtc);
            DashboardWindowHost.Refresh(assessed.Run);
        }

        ScanWindowHost.Show(services, result, progress.Warnings, assessed, LibraryWindowHost.MainWindowHandle(commandData.Application));

        logger.Info($"Scan report opened for {result.OpeningCount} opening(s), {result.PenetrationCount} service(s). " +
                    (assessed.Succeeded ? "The compliance check ran." : "The compliance check did not run."));
        return Result.Succeeded;
    }

    /// <summary>Asks before a counted check is spent; only Yes goes on.</summary>
    private static bool ConfirmScan(int remaining)
    {
        var dialog = new TaskDialog("BWIC Compliance — Scan Model")
        {
            MainInstruction = remaining == 1
                ? "Use the last Scan Model run on your trial?"
                : $"Use one of the {remaining.ToString(System.Globalization.CultureInfo.InvariantCulture)} Scan Model runs left on your trial?",
            MainContent =
                "One run counts as one check, however many BWIC openings it finds. Everything already assessed stays on the " +
                "dashboard and can be read, filtered and exported without using another.",
            CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No,
            DefaultButton = TaskDialogResult.Yes
        };
        return dialog.Show() == TaskDialogResult.Yes;
    }
}
