/*
 * Records the active project's last cached scan to a file. The project key comes from the Revit
 * session and doubles as the key into ComplianceRunCache and ParameterWriteCache, so no record is
 * built without a cached run. The run, the user, the clock and any parameter-write summary are
 * folded by AuditTrailRecorder.Build into one assessment, which FileAuditTrailStore saves. A
 * confirmation dialog follows, offering to open the folder only when the record sits beside the
 * model.
 */
using System.Diagnostics;

using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Platform;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands;

/// <summary>
/// Writes down what a scan concluded, as documentary evidence that it was run against the
/// model — including the BWICs it found compliant.
/// </summary>
/// <remarks>
/// <para>
/// Reading the model's *own* record is Review History; this command is what produces one.
/// </para>
/// </remarks>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public sealed class RecordAssessmentCommand : BwicCommandBase
{
    protected override string CommandName => "Record Assessment";

    protected override Result ExecuteCore(
        ExternalCommandData commandData,
        IServiceProvider services,
        IAppLogger logger)
    {
        var session = services.GetRequiredService<IRevitSession>();
        var projectKey = session.ActiveDocumentGuid;

        // A blank key means no document, and it is checked first because it is the lookup key for
        // both caches below.
        if (string.IsNullOrWhiteSpace(projectKey))
        {
            TaskDialog.Show("BWIC Compliance", "No document is open.");

            return Result.Cancelled;
        }

        // With no cached run, nothing is built or written and the command returns Cancelled rather
        // than Failed.
        if (!services.GetRequiredService<ComplianceRunCache>().TryGet(projectKey, out var run))
        {
            // A project with nothing assessed in it is answered here.
            new TaskDialog("BWIC Compliance — Record Assessment")
            {
                MainInstruction = "Nothing has been assessed yet.",
                MainContent = "Run Scan Model. It assesses the openings it finds, and this records "
                    + "what that check concluded — it does not assess anything itself, so a record "
                    + "is always of figures you have seen.",
            }.Show();

            return Result.Cancelled;
        }

        var subject = services.GetRequiredService<IUserContext>();
        var clock = services.GetRequiredService<IClock>();

        // The figures behind the parameter write, when that scan wrote them back.
        var writeCache = services.GetRequiredService<ParameterWriteCache>();
        // The result is ignored: with no cached write, writeSummary stays at its default and the
        // record goes without write figures.
        writeCache.TryGet(projectKey, out var writeSummary);

        // Context may be null, in which case the versions and the acceptance description both
        // reach Build as null.
        var assessment = AuditTrailRecorder.Build(
            run.Assessed,
            run.Names,
            run.Context?.Versions,
            projectKey,
            session.ActiveDocumentTitle ?? string.Empty,
            session.ActiveDocumentPath,
            session.RevitVersion,
            subject.DisplayName,
            clock.UtcNow,
            parameterWrite: writeSummary,
            acceptance: run.Context?.Acceptance?.Describe());

        var store = new FileAuditTrailStore(session.ActiveDocumentPath, Application.AddinPaths.UserDataDirectory);

        AuditTrailLocation location;

        // Only InvalidOperationException from the save is turned into a Failed result with a
        // dialog; other exception types are not caught here.
        try
        {
            location = store.Save(assessment);
        }
        catch (InvalidOperationException exception)
        {
            logger.Error("The assessment could not be recorded.", exception);

            new TaskDialog("BWIC Compliance — Record Assessment")
            {
                MainInstruction = "Nothing was recorded.",
                MainContent = exception.Message,
                FooterText = "The assessment itself is unaffected and is still on the dashboard.",
            }.Show();

            return Result.Failed;
        }

        logger.Info($"Recorded assessment {assessment.AssessmentId}: {assessment.OpeningCount} opening(s) to '{location.FilePath}'.");

        var confirmation = new TaskDialog("BWIC Compliance — Record Assessment")
        {
            MainInstruction = Recorded(assessment),
            MainContent = location.Note,
            ExpandedContent = "Written to:" + Environment.NewLine + location.FilePath,

            // A later scan may conclude something else, and both are kept.
            FooterText = "Records are never overwritten. Correcting one means recording another "
                + "and letting both stand.",
            CommonButtons = TaskDialogCommonButtons.Close,
        };

        // The command link is added only in this case, so CommandLink1 can come back from Show
        // only for a record saved beside the model.
        if (location.BesideModel)
        {
            confirmation.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Open the folder");
        }

        if (confirmation.Show() == TaskDialogResult.CommandLink1)
        {
            Reveal(location.Folder, logger);
        }

        return Result.Succeeded;
    }

    private static string Recorded(ComplianceAssessment assessment)
    {
        // With OpeningCount 1 this reads "Recorded one opening as " plus the id; with 3 it reads
        // "Recorded 3 openings as " plus the id, the count formatted for the current culture.
        return assessment.OpeningCount == 1
            ? "Recorded one opening as " + assessment.AssessmentId + "."
            : "Recorded " + assessment.OpeningCount.ToString(global::System.Globalization.CultureInfo.CurrentCulture)
                + " openings as " + assessment.AssessmentId + ".";
    }

    /// <summary>Opens Explorer at the record. Best effort: the record exists either way.</summary>
    private static void Reveal(string folder, IAppLogger logger)
    {
        try
        {
            // UseShellExecute hands the folder path to the shell, which opens it rather than
            // trying to run it as a program.
            var info = new ProcessStartInfo { FileName = folder, UseShellExecute = true };

            Process.Start(info);
        }
        catch (global::System.Exception exception)
        {
            // A failure is only logged as a warning; the command still returns Succeeded, since
            // the record was already saved.
            logger.Warn($"The audit trail folder could not be opened: {exception.Message}");
        }
    }
}
