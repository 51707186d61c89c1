/*
 * Builds a per-service compliance schedule from the run cached for the active document and writes
 * it to an Excel workbook or a CSV file. The steps run in this order: document check, cached-run
 * lookup, export options window, schedule build, licence allowance, an optional partial-export
 * confirmation and rebuild, save path, file write, then a summary dialog. Nothing is assessed
 * here: every figure comes from the CachedRun, so if no run is cached for the document the command
 * stops. The schedule is built before the licence is asked, because its result count is the number
 * the allowance is judged against.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Licensing;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.Export;
using BWICCompliance.Export.Writers;
using BWICCompliance.UI.Services;
using BWICCompliance.UI.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands;

/// <summary>
/// Schedule with one row per penetrating service against the compliance status, written to Excel
/// (.xlsx) or CSV.
/// </summary>
/// <remarks>
/// It reads the run <b>Scan Model</b> cached and recomputes nothing.
/// </remarks>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public sealed class ExportReportCommand : BwicCommandBase
{
    protected override string CommandName => "Export Report";
    protected override string RequiredFeature => "excelExport";

    protected override Result ExecuteCore(ExternalCommandData commandData, IServiceProvider services, IAppLogger logger)
    {
        IRevitSession session = services.GetRequiredService<IRevitSession>();
        // The document GUID is the key for both the run cache and the project settings store, so a
        // null or blank value has to stop the command before either is touched.
        string project = session.ActiveDocumentGuid;
        if (string.IsNullOrWhiteSpace(project))
        {
            TaskDialog.Show("BWIC Compliance", "No document is open.");
            return Result.Cancelled;
        }

        // Runs are cached per document GUID, so a run stored for another open project is never
        // picked up here.
        if (!services.GetRequiredService<ComplianceRunCache>().TryGet(project, out CachedRun run))
        {
            // No run is cached for this document. The check is not run quietly from here —
            // saying so beats a second, hidden pass over a model the user has not seen.
            new TaskDialog("BWIC Compliance — Export Report")
            {
                MainInstruction = "Nothing has been assessed yet.",
                MainContent = "Run Scan Model. It assesses the openings it finds, and the schedule "
                    + "reports the figures that check produced — it does not assess anything itself.",
            }.Show();
            return Result.Cancelled;
        }

        // The same package mappings are passed to the options window and to both schedule builds,
        // so the file groups services as the window showed them.
        PackageMappingSettings packages = services.GetRequiredService<IProjectSettingsStore>().LoadPackageMappings(project);

        // A null kind means the window was closed without a choice, and the command ends before
        // any schedule is built.
        ExportReportKind? kind = ExportReportWindowHost.Ask(run.Assessed, packages, LibraryWindowHost.MainWindowHandle(commandData.Application));
        if (kind is null)
        {
            logger.Info("The user cancelled at the export options window.");
            return Result.Cancelled;
        }

        // Only the Standard kind gives a condensed schedule. Every other kind gives the full one,
        // and the same flag is reused if the schedule is rebuilt below.
        bool condensed = kind == ExportReportKind.Standard;
        IClock clock = services.GetRequiredService<IClock>();
        ComplianceSchedule schedule = ScheduleBuilder.Build(
            run.Assessed, run.Names, run.Context, clock.UtcNow, packages, condensed);
        // The licence is asked about the result count of the full schedule, not about
        // run.Assessed.Count, so what is measured is exactly what would be written.
        int trialResults = schedule.ResultCount;

        // An export the licence refuses is not written. The schedule above is built first so its
        // results can be counted for the licence check.
        LicenceSubject subject = LicenceSubject.ReadSafely(
            services.GetService<IProjectIdentityStore>(), caveat => logger.Warn(caveat));
        // A caveat from reading the project identity is logged as a warning, but it does not stop
        // the export. The ProjectId read here is still passed on.
        if (subject.Caveat is { } shortFall)
        {
            logger.Warn(shortFall);
        }

        ExportAllowance allowance = services.GetRequiredService<IEntitlementService>()
            .AllowanceForExport(subject.ProjectId, trialResults);

        Permission verdict = allowance.Permission;
        if (!verdict.IsAllowed)
        {
            logger.Warn($"Export refused: {verdict.Cause}. {verdict.Reason}");
            new TaskDialog("BWIC Compliance — Export Report")
            {
                MainInstruction = "This export is not available on the current licence.",
                MainContent = verdict.Reason + "\n\n" + verdict.NextStep,
            }.Show();
            return Result.Cancelled;
        }

        // A truncated allowance grants fewer results than were requested. For example, if 40 are
        // requested and 25 granted, the user is asked first, and only a Yes leads to a 25-opening
        // schedule.
        if (allowance.IsTruncated)
        {
            if (!ConfirmPartialExport(allowance))
            {
                logger.Info($"The user declined a partial export of {allowance.Granted} of {trialResults} result(s).");
                return Result.Cancelled;
            }

            // The schedule is rebuilt rather than trimmed, so that BuildLimited can carry the
            // trial cause text into the file and set the Truncation that the final dialog reads.
            schedule = ScheduleBuilder.BuildLimited(
                run.Assessed, allowance.Granted, TrialCause(allowance), run.Names, run.Context,
                clock.UtcNow, packages, condensed);
        }

        // Cancelling the save dialog ends the command with nothing written. The licence check
        // above has already run by then.
        string? path = PickSavePath(session);
        if (string.IsNullOrWhiteSpace(path))
        {
            return Result.Cancelled;
        }

        // Only I/O and access errors become a dialog and Result.Failed. Any other exception leaves
        // this method.
        try
        {
            // The format follows the chosen path alone. Only a ".csv" ending, in any letter case,
            // gives CSV; every other path, including one with no extension, goes to the workbook
            // writer.
            if (path.EndsWith(".csv", System.StringComparison.OrdinalIgnoreCase))
            {
                // The UTF-8 byte order mark lets Excel detect the encoding when the CSV is opened
                // directly, so non-ASCII text is shown correctly.
                File.WriteAllText(path, CsvScheduleWriter.Write(schedule), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
            }
            else
            {
                XlsxScheduleWriter.Write(schedule, path);
            }
        }
        catch (System.Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            logger.Error($"The schedule could not be written to '{path}'.", ex);
            new TaskDialog("BWIC Compliance — Export Report")
            {
                MainInstruction = "The schedule could not be written.",
                MainContent = ex.Message,
                FooterText = "The file may be open in Excel.",
            }.Show();
            return Result.Failed;
        }

        logger.Info($"Exported {schedule.Rows.Count} schedule row(s) and {schedule.Evidence.Count} evidence row(s) to '{path}'.");

        // The headline and trial paragraph depend on the schedule's own Truncation, not on the
        // allowance, so the dialog describes what the written file actually contains.
        ScheduleTruncation? truncation = schedule.Truncation;
        new TaskDialog("BWIC Compliance — Export Report")
        {
            MainInstruction = truncation is not null
                ? $"Exported {truncation.Written} of {truncation.Assessed} openings."
                : $"{schedule.Rows.Count} row(s) exported for {run.Assessed.Count} opening(s).",
            MainContent =
                (truncation is not null
                    ? $"The trial licence limits one exported file to {allowance.Limit} "
                        + $"openings, so the other {truncation.Omitted} are not in it. The file "
                        + "says so at the top of the schedule, and they are still on the dashboard. "
                        + "The number of exports is not limited.\n\n"
                    : string.Empty)
                + "One row per penetrating service, so an opening carrying two services appears twice. "
                + "The BWIC ID ties them together."
                + (schedule.Responsibility.Count > 0
                    ? $"\n\nThe Responsibility sheet lists {schedule.Responsibility.Count} "
                        + "row(s) of MEP elements still to resolve, with the model each element id belongs to."
                    : string.Empty)
                + (schedule.Evidence.Count > 0
                    ? $" A further sheet lists the {schedule.Evidence.Count} evidence "
                        + "document(s) cited."
                    : string.Empty),
            ExpandedContent = path,
            FooterText = schedule.ContainsDemoData
                ? "DEMO DATA — NOT FOR CONSTRUCTION — a placeholder record reached this schedule."
                : "\"Matches Tested System\" means the modelled configuration falls within the documented "
                    + "scope of a verified record in this library. It is not a statement of legal "
                    + "compliance, and it does not replace inspection or professional judgement.",
        }.Show();

        // Success is reported only after the file has been written and the summary dialog has
        // closed.
        return Result.Succeeded;
    }

    // Not inlined: the save dialog needs WPF, which is resolved only once there is a schedule to save.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string? PickSavePath(IRevitSession session)
    {
        var dialogs = new WpfDialogService();
        return dialogs.PickSaveFileAsync(
                "Export the BWIC Compliance Schedule",
                "Excel workbook (*.xlsx)|*.xlsx|CSV (*.csv)|*.csv",
                SuggestedName(session))
            .GetAwaiter().GetResult();
    }

    /// <summary>
    /// If the allowance carries no Limit, the text falls back to "a fixed number of". With a Limit
    /// of 50 it reads "limits one exported file to 50 openings".
    /// </summary>
    private static string TrialCause(ExportAllowance allowance)
        => "The trial licence limits one exported file to "
            + (allowance.Limit?.ToString(CultureInfo.InvariantCulture) ?? "a fixed number of")
            + " openings, so the export stopped there. The number of exports is not limited.";

    /// <summary>
    /// The default button is No, so pressing Enter or closing the dialog declines, and only an
    /// explicit Yes returns true.
    /// </summary>
    private static bool ConfirmPartialExport(ExportAllowance allowance)
    {
        string granted = allowance.Granted.ToString(CultureInfo.InvariantCulture);
        string requested = allowance.Requested.ToString(CultureInfo.InvariantCulture);

        var dialog = new TaskDialog("BWIC Compliance — Export Report")
        {
            MainInstruction = $"Export {granted} of {requested} openings?",
            MainContent =
                $"The trial licence limits one exported file to {granted} openings, so this file "
                + $"cannot cover the whole model.\n\n"
                + $"The file will state at the top of the schedule that it reports {granted} of "
                + $"{requested} openings, so it cannot be mistaken for a complete one. The openings "
                + $"left out stay on the dashboard and are not lost.\n\n"
                + $"Exporting costs nothing and you may do it as often as you like — what the trial "
                + $"limits is the size of each file, not the number of them.",
            CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No,
            DefaultButton = TaskDialogResult.No,
            FooterText = "A licence removes the limit and exports the model in one file. See Help.",
        };
        return dialog.Show() == TaskDialogResult.Yes;
    }

    /// <summary>
    /// A null title becomes "model". Each character that is invalid in a file name is replaced with
    /// '-', so "A/B" becomes "A-B". The suggested name always ends in .xlsx, which makes the
    /// workbook the default format.
    /// </summary>
    private static string SuggestedName(IRevitSession session)
    {
        string title = session.ActiveDocumentTitle ?? "model";
        foreach (char invalid in Path.GetInvalidFileNameChars())
        {
            title = title.Replace(invalid, '-');
        }

        return title + " — BWIC schedule.xlsx";
    }
}
