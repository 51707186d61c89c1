/*
 * Opens the small example model unlicensed and assesses BW-01 through Assess to get a baseline.
 * Then, in the order the settings window uses, it loads the saved assessment settings, summarises
 * the default ruleset and builds the window's view model from both. That view model is then driven
 * directly: it saves the acceptance switch at Medium, registers the project through a pending
 * external event and turns on usage consent. A second call to Assess on the same harness must then
 * show the saved switch in BW-01's result.
 */
using Autodesk.Revit.UI;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Platform;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Ports.Rules;
using BWICCompliance.Core.Services;
using BWICCompliance.Database.Settings;
using BWICCompliance.Revit.Commands;
using BWICCompliance.Revit.Licensing;
using BWICCompliance.UI.Services;
using Xunit;
using Xunit.Abstractions;

namespace BWICCompliance.Tests.Jobs;

/// <summary>
/// Project Settings, behind the licence gate, in the order ShowProjectSettingsCommand and ProjectSettingsWindowHost
/// run it: the saved settings (the default when none), the ruleset summary, then the window's view model: the
/// acceptance switch saved and obeyed by the next assessment, the project registered in the model, and the
/// usage-data answer kept.
/// </summary>
[Collection(AddinCollection.Name)]
public class ProjectSettingsJobTests
{
    private readonly ITestOutputHelper _output;

    public ProjectSettingsJobTests(ITestOutputHelper output) => _output = output;

    [Fact]
    public void The_switch_lets_an_interpreted_match_stand_and_the_project_is_registered()
    {
        using var addin = new AddinHarness();
        addin.Open(AddinHarness.Model("small.json"));
        // The licence stays shut, so the settings flow below is driven directly rather than
        // through the gated button.
        Assert.False(((RaldaLiaLicenseService)addin.Get<ILicenseService>()).State.IsLicensed);
        // The wrap is seeded before the first assessment, so both assessments of BW-01 run against
        // the same library.
        addin.SeedCopperPipeWrap();
        string projectId = addin.Get<IRevitSession>().ActiveDocumentGuid!;

        // Before: BW-01's copper pipe and blockwork were read by interpretation, so the match goes to a person.
        Assessed before = Assess(addin, projectId);
        Assert.Equal((ComplianceStatus.ReviewRequired, "CONFIDENCE_BELOW_THRESHOLD"), (before.Status, before.Code));

        var store = addin.Get<IProjectSettingsStore>();
        var provider = addin.Get<IRulesetProvider>();
        BWICCompliance.UI.ViewModels.ProjectSettingsViewModel settings;
        // Reading the settings and building the view model happen inside the harness's Inline
        // scope, which is disposed before the save and register steps run.
        using (addin.Inline())
        {
            var saved = store.LoadAssessmentSettings(projectId);
            Assert.False(saved.AcceptLowerConfidence);
            // The default ruleset is looked up by its id, with null as the second argument.
            var ruleset = provider.Get("bwic-default", null);
            var sections = RulesetSummary.Describe(ruleset, provider.HashOf(ruleset));
            foreach (var section in sections) _output.WriteLine($"## {section.Title} [{section.Badge}]\n{section.Body}");
            Assert.Equal(new[] { "Ruleset", "What is compared", "What the model has to state", "How strictly it judges" },
                sections.Select(s => s.Title));
            // The first section must quote the same content hash the provider computes, so the
            // summary and the provider agree on which ruleset is shown.
            Assert.Contains("Content hash " + provider.HashOf(ruleset), sections[0].Body);
            settings = ProjectSettingsWindowHost.ViewModel(addin.Services, projectId, sections, saved,
                ruleset.Settings.MinimumConfidenceForAutomaticMatch.ToString(), new Confirming());
        }
        Assert.False(settings.IsRegistered);

        settings.AcceptLowerConfidence = true;
        settings.AcceptedConfidence = ParseConfidence.Medium;
        // Save runs synchronously, so the file can be checked at once; if it is missing, the
        // assertion reports the view model's status message.
        settings.SaveCommand.Execute(null);
        string file = Path.Combine(addin.UserDataDirectory, "projects", JsonProjectSettingsStore.ProjectFolderName(projectId), "assessment-settings.json");
        Assert.True(File.Exists(file), settings.StatusMessage);
        _output.WriteLine(settings.SettingsSummary + "\n" + File.ReadAllText(file));

        // The window is modeless: the registering transaction waits for Revit's next idle.
        Task registering = settings.RegisterCommand.ExecuteAsync(null);
        // Registering must still be pending here, because it completes only after
        // ExternalEvent.RunPending drains the queued event; the ten-second Wait fails the test if
        // it never finishes.
        Assert.False(registering.IsCompleted);
        ExternalEvent.RunPending(addin.Ui);
        Assert.True(registering.Wait(TimeSpan.FromSeconds(10)));
        using (addin.Inline())
        {
            var registration = addin.Get<IProjectIdentityStore>().Read();
            Assert.NotNull(registration);
            // The registration text must quote the project id read back from the identity store,
            // not one held by the view model.
            Assert.Equal("Registered as project " + registration.ProjectId + ".", settings.RegistrationText);
            _output.WriteLine($"{settings.RegistrationText} {settings.StatusMessage} (by {registration.StampedBy})");
        }

        settings.UsageAllowed = true;
        // Setting UsageAllowed on the view model writes the consent store at once, with no
        // separate save.
        Assert.True(addin.Get<ITelemetryConsentStore>().Load().UsageAllowed);

        // After: the next assessment accepts the medium-confidence readings and says so.
        Assessed after = Assess(addin, projectId);
        Assert.Equal((ComplianceStatus.Compliant, "MATCHES_TESTED_SYSTEM_LOWERED_CONFIDENCE"), (after.Status, after.Code));
        Assert.Contains("This project accepts values read below the exact confidence", after.Reason);
        Assert.Contains("accepting values read at Medium confidence", after.Message);
    }

    /// <summary>
    /// Holds just the four fields the assertions compare for BW-01.
    /// </summary>
    private sealed record Assessed(ComplianceStatus Status, string? Code, string Reason, string Message);

    /// <summary>As Scan Model runs it: the scan, then the compliance check; BW-01's result.</summary>
    private Assessed Assess(AddinHarness addin, string projectId)
    {
        // The scan and the check both run inside one Inline scope, blocking on the scan with
        // GetAwaiter().GetResult().
        using var inline = addin.Inline();
        var scope = addin.Get<IProjectSettingsStore>().LoadScanScope(projectId);
        var scan = addin.Get<ModelScanService>().ScanAsync(projectId, new CollectingProgressReporter(), scope).GetAwaiter().GetResult();
        var attempt = ComplianceCheckRunner.Run(addin.Services, scan, addin.Logger);
        // Single throws unless exactly one assessed opening carries the mark BW-01.
        var result = attempt.Run!.Assessed.Single(a => a.Configuration.Opening.OpeningMark == "BW-01").Result;
        _output.WriteLine($"BW-01: {result.Status} {result.ReasonCode} {result.Reason}\n{attempt.Message}");
        return new Assessed(result.Status, result.ReasonCode, result.Reason, attempt.Message);
    }

    /// <summary>The person answers "Register" and is told nothing else.</summary>
    private sealed class Confirming : IDialogService
    {
        public Task ShowInfoAsync(string title, string message) => Task.CompletedTask;
        /// <summary>
        /// Any warning during save or register throws, failing the test with the warning's message.
        /// </summary>
        public Task ShowWarningAsync(string title, string message) => throw new InvalidOperationException(message);
        public Task<bool> ConfirmAsync(string title, string message, string acceptText, string cancelText) => Task.FromResult(true);
        public Task<string?> PickSaveFileAsync(string title, string filter, string defaultFileName) => Task.FromResult<string?>(null);
        public Task<string?> PickOpenFileAsync(string title, string filter) => Task.FromResult<string?>(null);
    }
}
