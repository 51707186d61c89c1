/*
 * Gathers what the Project Settings window needs for the active document and then opens it: the
 * saved assessment settings, the automatic-match confidence threshold and a summary of the
 * "bwic-default" ruleset. A source that cannot be read is replaced rather than stopping the
 * command. Unreadable settings fall back to defaults after a warning dialog. An unreadable ruleset
 * yields a single problem section in place of the summary. The window opens in every case once a
 * document is open.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Reporting;
using BWICCompliance.Core.Model.Rules;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Rules;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands;

/// <summary>
/// Shows what is invisible during a run. The summary is derived from the ruleset the engine actually uses, so the concepts
/// it lists and the version number it prints cannot drift from what gets compared.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public sealed class ShowProjectSettingsCommand : BwicCommandBase
{
    protected override string CommandName => "Project Settings";

    protected override Result ExecuteCore(ExternalCommandData commandData, IServiceProvider services, IAppLogger logger)
    {
        var session = services.GetRequiredService<IRevitSession>();
        var projectId = session.ActiveDocumentGuid;
        if (string.IsNullOrWhiteSpace(projectId))
        {
            TaskDialog.Show("BWIC Compliance", "No document is open.");
            return Result.Cancelled;
        }

        AssessmentSettings assessmentSettings;
        // Only InvalidOperationException counts as unreadable settings; any other exception
        // reaches the base class, which logs it, reports a crash and shows its error dialog.
        try
        {
            assessmentSettings = services.GetRequiredService<IProjectSettingsStore>().LoadAssessmentSettings(projectId);
        }
        catch (InvalidOperationException problem)
        {
            logger.Warn("Assessment settings unreadable; opening on defaults. " + problem.Message);
            TaskDialog.Show("BWIC Compliance — Project Settings",
                "This project's saved assessment settings could not be read, so the window opens on the defaults. Saving " +
                "will replace the unreadable file." + Environment.NewLine + Environment.NewLine + problem.Message);
            assessmentSettings = AssessmentSettings.CreateDefault();
        }

        var provider = services.GetService<IRulesetProvider>();
        // This stays the engine's default only when the ruleset cannot be read; otherwise it is
        // overwritten with the ruleset's own setting.
        var rulesetThreshold = RulesetSettings.Default.MinimumConfidenceForAutomaticMatch.ToString(); // what the engine applies when a ruleset states none
        IReadOnlyList<ReportSection> sections;
        try
        {
            // A missing provider is turned into the same InvalidOperationException that a refused
            // ruleset would raise, so both end in the fallback section below.
            var summaryRuleset = provider?.Get("bwic-default", null)
                                 ?? throw new InvalidOperationException("No ruleset provider is registered.");
            rulesetThreshold = summaryRuleset.Settings.MinimumConfidenceForAutomaticMatch.ToString();
            // The null-forgiving operator holds because a null provider has already thrown on the
            // line above.
            sections = RulesetSummary.Describe(summaryRuleset, provider!.HashOf(summaryRuleset));
        }
        catch (InvalidOperationException problem)
        {
            logger.Error("Project Settings opened without a ruleset summary.", problem);
            // One expanded, problem-severity section stands in for the whole summary, so the
            // window still opens and says why nothing can be compared.
            sections =
            [
                new ReportSection(
                    title: "The ruleset could not be read",
                    body: "No ruleset could be loaded, so what the engine would compare cannot be shown here and no compliance " +
                          "check can run either." + Environment.NewLine + Environment.NewLine + problem.Message +
                          Environment.NewLine + Environment.NewLine + "Help lists every ruleset found and why any of them was refused.",
                    badge: "unavailable", severity: ReportSeverity.Problem, startsExpanded: true)
            ];
        }

        // Succeeded is returned even when the window opens on default settings or on the fallback
        // section.
        ProjectSettingsWindowHost.Show(services, projectId, sections, assessmentSettings, rulesetThreshold,
            commandData.Application.MainWindowHandle);
        return Result.Succeeded;
    }
}
