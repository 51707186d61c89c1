/*
 * Writes the compliance outcome held in the cached run onto opening instances as parameter values,
 * and re-assesses nothing. The command checks for a document and a cached run, then loads the
 * project's parameter-write settings; if writing is switched off, it branches to a setup offer
 * instead. Otherwise the licence allowance is asked for the count of assessed openings, the list
 * is cut to the granted number, and a plan is made and confirmed. Only after confirmation does
 * IParameterWriter write the plan. A summary is then stored in ParameterWriteCache for the
 * project, and a result dialog reports what was and was not written.
 */
using System.Globalization;
using System.IO;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Licensing;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.UI.Services;
using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands;

/// <summary>
/// Writes the compliance results onto matched BWIC openings as instance parameters.
///
/// <para>It applies what the cached ASSESSMENT decided and never re-decides anything: the assessment
/// ran earlier. This only turns a decision into values the model can keep, and says what it
/// cannot.</para>
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public sealed class WriteResultsCommand : BwicCommandBase
{
    protected override string CommandName => "Write Results to Model";

    protected override Result ExecuteCore(ExternalCommandData commandData, IServiceProvider services, IAppLogger logger)
    {
        // A null or blank GUID both mean no document. The same value later keys the run cache, the
        // settings store and the write cache.
        string? project = services.GetRequiredService<IRevitSession>().ActiveDocumentGuid;
        if (string.IsNullOrWhiteSpace(project))
        {
            TaskDialog.Show("BWIC Compliance", "No document is open.");
            return Result.Cancelled;
        }

        if (!services.GetRequiredService<ComplianceRunCache>().TryGet(project, out CachedRun run))
        {
            new TaskDialog("BWIC Compliance — Write Results")
            {
                MainInstruction = "Nothing has been assessed yet.",
                MainContent = "Run Scan Model. It assesses the openings it finds, and this writes "
                    + "what that check concluded — it does not assess anything itself.",
            }.Show();
            return Result.Cancelled;
        }

        // These settings are per project. OfferToSetUp may change Enabled on this same object and
        // save it back.
        ParameterWriteSettings settings = services.GetRequiredService<IProjectSettingsStore>().LoadParameterWriteSettings(project);

        // When writing is off, no licence check is made, and the result of the setup offer is the
        // command's result.
        if (!settings.Enabled)
        {
            return OfferToSetUp(services, settings, project, logger);
        }

        // A trial limits how many openings are written. The licence tells us how many may be
        // covered; the rest are reported as untouched rather than quietly written. A refused
        // request writes nothing.
        LicenceSubject subject = LicenceSubject.ReadSafely(
            services.GetService<IProjectIdentityStore>(), caveat => logger.Warn(caveat));
        if (subject.Caveat is { } shortFall)
        {
            logger.Warn(shortFall);
        }

        // Here the licence is asked about assessed openings, not about schedule rows, because each
        // opening gets one set of values.
        ExportAllowance allowance = services.GetRequiredService<IEntitlementService>()
            .AllowanceForExport(subject.ProjectId, run.Assessed.Count);

        if (!allowance.Permission.IsAllowed)
        {
            logger.Warn($"Write Results refused: {allowance.Permission.Cause}. {allowance.Permission.Reason}");
            new TaskDialog("BWIC Compliance — Write Results")
            {
                MainInstruction = "Writing results is not available on the current licence.",
                MainContent = allowance.Permission.Reason + "\n\n" + allowance.Permission.NextStep,
            }.Show();
            return Result.Cancelled;
        }

        // For example, with 120 assessed and 50 granted, First keeps the first 50 in cached order.
        // The other 70 are not in the plan and keep whatever values they already have.
        IReadOnlyList<AssessedOpening> toWrite = allowance.IsTruncated
            ? First(run.Assessed, allowance.Granted)
            : run.Assessed;

        var planner = new ParameterWritePlanner(settings);
        // Context may be null, in which case the planner receives null versions. StoredUtc is the
        // time the run was cached, not the current time.
        ParameterWritePlan plan = planner.Plan(
            toWrite, run.Names, run.Context?.Versions, run.StoredUtc);

        // A plan that cannot run writes nothing, and plan.Describe gives the reason shown to the
        // user.
        if (!plan.CanRun)
        {
            new TaskDialog("BWIC Compliance — Write Results")
            {
                MainInstruction = "Nothing was written.",
                MainContent = plan.Describe(),
            }.Show();
            return Result.Cancelled;
        }

        // Example: 120 requested and 50 granted gives "remaining 70". The text is prefixed to the
        // plan description only when the allowance is truncated.
        string truncation = allowance.IsTruncated
            ? $"This licence covers {allowance.Granted.ToString(CultureInfo.InvariantCulture)} of the "
                + $"{allowance.Requested.ToString(CultureInfo.InvariantCulture)} assessed openings. The "
                + $"remaining {(allowance.Requested - allowance.Granted).ToString(CultureInfo.InvariantCulture)} "
                + $"will be left untouched - not marked, not cleared - so a schedule filtered on these "
                + $"parameters will show fewer openings than the model has.\n\n"
            : string.Empty;

        // Cancel is the default, and any answer other than the two command links, including
        // closing the dialog, ends as Cancelled.
        var confirm = new TaskDialog("BWIC Compliance — Write Results")
        {
            MainInstruction = allowance.IsTruncated
                ? "Write results for part of the model?"
                : "Write the results into the model?",
            MainContent = truncation + plan.Describe(),
            ExpandedContent = "This is one undo step. Nothing else in the model is touched, and no parameter is created: any "
                + "that are not already on the families are reported afterwards.",
            CommonButtons = TaskDialogCommonButtons.Cancel,
            DefaultButton = TaskDialogResult.Cancel,
        };
        confirm.AddCommandLink(
            TaskDialogCommandLinkId.CommandLink1,
            allowance.IsTruncated ? "Write the results this licence covers" : "Write the results",
            "One undo step. Existing values that are already correct are left alone.");
        confirm.AddCommandLink(
            TaskDialogCommandLinkId.CommandLink2,
            "Save the shared parameter file",
            "The parameters this writes into, ready to load in Manage > Shared Parameters.");

        TaskDialogResult chosen = confirm.Show();
        // Saving the shared parameter file from this dialog ends the command, and nothing is
        // written to the model.
        if (chosen == TaskDialogResult.CommandLink2)
        {
            return SaveSharedParameterFile(settings, logger);
        }

        if (chosen != TaskDialogResult.CommandLink1)
        {
            logger.Info("The user cancelled the parameter write.");
            return Result.Cancelled;
        }

        IParameterWriter writer = services.GetRequiredService<IParameterWriter>();
        // The write is awaited synchronously, so the summary and dialog below always reflect a
        // finished write.
        ParameterWriteReport report = writer.WriteAsync(plan.Writes, settings).GetAwaiter().GetResult();

        // The summary records time, user and counts against this project, replacing whatever the
        // cache holds for that key.
        services.GetRequiredService<ParameterWriteCache>().Store(project, new BWICCompliance.Core.Model.Assessment.ParameterWriteSummary(
            services.GetRequiredService<IClock>().UtcNow,
            services.GetRequiredService<IUserContext>().DisplayName,
            report.OpeningsWritten,
            report.ValuesWritten,
            report.ValuesFailed,
            // "Written" names the PARAMETERS this run applies, not those whose values changed. Five
            // of six unchanged openings are the normal case, and an empty column there would read
            // as a tool that did not know what it had looked at.
            Written(settings)));

        // Anything not written needs to be said, and where to go for parameters that are missing.
        var result = new TaskDialog("BWIC Compliance — Write Results")
        {
            MainInstruction = report.Headline,
            MainContent = report.Describe(),
            FooterText = report.ValuesWritten > 0 ? "Ctrl+Z undoes the whole write." : string.Empty,
            CommonButtons = TaskDialogCommonButtons.Close,
        };
        // The save link is offered only when parameters were found to be missing from the
        // families.
        if (report.MissingParameters.Count > 0)
        {
            result.AddCommandLink(
                TaskDialogCommandLinkId.CommandLink1,
                "Save the shared parameter file",
                "Creates the missing parameters, ready to load in Manage > Shared Parameters.");
        }

        // The second test matches the condition under which the link was added, so no other result
        // can start a save.
        if (result.Show() == TaskDialogResult.CommandLink1 && report.MissingParameters.Count > 0)
        {
            SaveSharedParameterFile(settings, logger);
        }

        // Succeeded if any value was written or the write was committed; otherwise Cancelled, for
        // example when every parameter was missing and no change was committed.
        return report.ValuesWritten > 0 || report.Committed ? Result.Succeeded : Result.Cancelled;
    }

    /// <summary>The first <paramref name="count"/> openings, in order.</summary>
    private static IReadOnlyList<AssessedOpening> First(IReadOnlyList<AssessedOpening> assessed, int count)
    {
        // A count at or above the list length returns the same list instance. A negative count
        // gives an empty list, because the capacity is clamped and the loop never runs.
        if (count >= assessed.Count)
        {
            return assessed;
        }

        var kept = new List<AssessedOpening>(count < 0 ? 0 : count);
        for (int i = 0; i < count && i < assessed.Count; i++)
        {
            kept.Add(assessed[i]);
        }

        return kept;
    }

    /// <summary>Writing is off. Offer to set it up rather than pretending the button did nothing.</summary>
    private static Result OfferToSetUp(IServiceProvider services, ParameterWriteSettings settings, string project, IAppLogger logger)
    {
        var offer = new TaskDialog("BWIC Compliance — Write Results")
        {
            MainInstruction = "Writing results into the model is switched off.",
            MainContent = "Before it can be switched on, the compliance parameters have to exist on "
                + "the BWIC families. They are not created automatically — that would change the "
                + "schema of your model without being asked.",
            ExpandedContent = "Save the shared parameter file, load it in Manage > Shared Parameters, "
                + "then bind the 'BWIC Compliance' group to your opening categories as INSTANCE "
                + "parameters.",
            CommonButtons = TaskDialogCommonButtons.Close,
        };
        offer.AddCommandLink(
            TaskDialogCommandLinkId.CommandLink1,
            "Save the shared parameter file",
            string.Join(", ", SharedParameterFileWriter.Names(settings)));
        offer.AddCommandLink(
            TaskDialogCommandLinkId.CommandLink2,
            "Switch writing on",
            "Only do this once the parameters are bound.");

        // Only the two command links act. The Close button returns Cancelled.
        TaskDialogResult answer = offer.Show();
        if (answer == TaskDialogResult.CommandLink1)
        {
            return SaveSharedParameterFile(settings, logger);
        }

        if (answer == TaskDialogResult.CommandLink2)
        {
            // The settings object is changed and saved, but nothing is written in this run; the
            // user has to press Write Results again, which then reads the saved setting.
            settings.Enabled = true;
            services.GetRequiredService<IProjectSettingsStore>().SaveParameterWriteSettings(project, settings);
            logger.Info("Writing results to the model was switched on for this project.");
            TaskDialog.Show(
                "BWIC Compliance",
                "Writing is on for this project. Press Write Results again to write.");
            return Result.Succeeded;
        }

        return Result.Cancelled;
    }

    private static Result SaveSharedParameterFile(ParameterWriteSettings settings, IAppLogger logger)
    {
        var dialogs = new WpfDialogService();
        string? path = dialogs.PickSaveFileAsync(
                "Save the BWIC Compliance shared parameter file",
                "Shared parameter file (*.txt)|*.txt",
                "BWIC-Compliance-Shared-Parameters.txt")
            .GetAwaiter().GetResult();
        if (string.IsNullOrWhiteSpace(path))
        {
            return Result.Cancelled;
        }

        // The file content depends only on the settings, so it can be saved whether or not writing
        // is switched on.
        File.WriteAllText(path, SharedParameterFileWriter.Write(settings), Encoding.UTF8);
        logger.Info($"Shared parameter file written to '{path}'.");

        TaskDialog.Show(
            "BWIC Compliance",
            "Saved." + System.Environment.NewLine + System.Environment.NewLine + path);
        return Result.Succeeded;
    }

    /// <summary>
    /// Names come from the active mappings in the order Active() yields them, whether or not any
    /// value for them changed.
    /// </summary>
    private static IReadOnlyList<string> Written(ParameterWriteSettings settings)
    {
        var names = new List<string>();
        foreach (ParameterWriteMapping mapping in settings.Active())
        {
            names.Add(mapping.ParameterName);
        }

        return names;
    }
}
