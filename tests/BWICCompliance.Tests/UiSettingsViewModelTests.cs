/*
 * Drives ProjectSettingsViewModel and MapMaterialsSetupViewModel through their properties and
 * commands. The save is passed in as a delegate that records or rejects each candidate. Dialogs
 * records warning texts, ConsentStore hands out a fixed consent and records each save, and
 * SilentLogger discards everything. Each Project Settings case calls Load first with the
 * assessment settings the window edits.
 */
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Reporting;
using BWICCompliance.Core.Model.Telemetry;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.UI.Services;
using BWICCompliance.UI.ViewModels;
using Xunit;

namespace BWICCompliance.Tests;

/// <summary>
/// The settings windows' rules: Project Settings saves the "accept interpreted values" switch only
/// when switched on and saved, keeps what it does not edit, and keeps the edits when the save
/// fails; the usage-data answer reaches its store; Map Materials reads the models chosen.
/// </summary>
public class UiSettingsViewModelTests
{
    [Fact]
    public async Task The_switch_is_saved_only_once_switched_on_and_keeps_the_rest()
    {
        // Each candidate given to the save delegate is recorded, and returning true reports
        // success.
        var saved = new List<AssessmentSettings>();
        // The restriction and the approved id are not edited by the window; they are set here to
        // check they survive the save.
        var loaded = new AssessmentSettings { RestrictToApprovedOnly = true, ApprovedManufacturerIds = { "m-1" } };
        var viewModel = Settings(candidate => { saved.Add(candidate); return true; });
        viewModel.Load(new[] { new ReportSection("Ruleset", "text") }, loaded, "Exact", LicenceSubject.Unregistered);

        Assert.False(viewModel.AcceptLowerConfidence);
        // Nothing has changed yet, so Save is not offered.
        Assert.False(viewModel.SaveCommand.CanExecute(null));

        viewModel.AcceptLowerConfidence = true;
        viewModel.AcceptedConfidence = ParseConfidence.Medium;
        await viewModel.SaveCommand.ExecuteAsync(null);

        AssessmentSettings written = Assert.Single(saved);
        Assert.True(written.AcceptLowerConfidence);
        Assert.Equal(ParseConfidence.Medium, written.AcceptedConfidence);
        Assert.True(written.RestrictToApprovedOnly);
        Assert.Equal(new[] { "m-1" }, written.ApprovedManufacturerIds);
        // HasChanges resets after a successful save, and the loaded object is untouched, so the
        // saved candidate is a separate object.
        Assert.False(viewModel.HasChanges);
        Assert.False(loaded.AcceptLowerConfidence);
    }

    [Fact]
    public async Task A_failed_save_keeps_the_edits_and_an_unusable_one_is_refused()
    {
        var dialogs = new Dialogs();
        int calls = 0;
        // The delegate counts its calls and reports failure every time.
        var viewModel = Settings(_ => { calls++; return false; }, dialogs);
        viewModel.Load(Array.Empty<ReportSection>(), AssessmentSettings.CreateDefault(), "High", LicenceSubject.Unregistered);

        viewModel.AcceptLowerConfidence = true;
        await viewModel.SaveCommand.ExecuteAsync(null);
        Assert.Equal(1, calls);
        // A failed save leaves the edits pending and Save still enabled.
        Assert.True(viewModel.HasChanges);
        Assert.True(viewModel.SaveCommand.CanExecute(null));

        // Exact as the accepted level is refused before the delegate runs: calls stays at 1 and
        // one warning is shown instead.
        viewModel.AcceptedConfidence = ParseConfidence.Exact;
        await viewModel.SaveCommand.ExecuteAsync(null);
        Assert.Equal(1, calls);
        Assert.Single(dialogs.Warnings);
    }

    [Fact]
    public void A_usage_data_answer_reaches_the_store_under_the_notice_answered()
    {
        // The store starts with usage allowed, diagnostics refused, and a fixed accepted notice
        // version.
        var store = new ConsentStore(new TelemetryConsent(usageAllowed: true, diagnosticsAllowed: false), "2026-10");
        var viewModel = Settings(_ => true, consent: store);

        Assert.True(viewModel.UsageAllowed);
        // Setting DiagnosticsAllowed saves at once, without the Save command. The usage answer and
        // the store's own version are carried into that save.
        viewModel.DiagnosticsAllowed = true;

        (TelemetryConsent consent, string? version) = Assert.Single(store.Saved);
        Assert.True(consent.UsageAllowed);
        Assert.True(consent.DiagnosticsAllowed);
        Assert.Equal("2026-10", version);
    }

    [Fact]
    public void Map_materials_reads_the_models_chosen_and_a_saved_choice_wins()
    {
        // Two loaded links are offered: arch, which the saved scope reads for hosts, and new,
        // which the saved scope does not mention.
        var offer = new ScanScopeOffer("Level 1", true, null, Array.Empty<ScanCategoryOffer>(),
            new[]
            {
                new ScanLinkOffer("arch", "Architecture", true, true, null),
                new ScanLinkOffer("new", "New link", true, true, null),
            },
            null);
        var saved = new ScanScopeSettings { Coverage = ScanCoverage.WholeModel, OpeningCategories = { "Generic Models" } };
        saved.Sources.Add(new ScanSourceScope(null, "Active document", ScanPurpose.Services));
        saved.Sources.Add(new ScanSourceScope("arch", "Architecture", ScanPurpose.Hosts));

        var viewModel = new MapMaterialsSetupViewModel(offer, saved);
        // Links follow offer order, so Links[1] is the new link.
        viewModel.Links[1].AsServices = true;
        ScanScopeSettings scope = viewModel.ToSettings();

        Assert.Equal(ScanCoverage.WholeModel, scope.Coverage);
        Assert.Equal(new[] { "Generic Models" }, scope.OpeningCategories);
        // A null source id stands for the active document; saved as services only, it does not
        // read hosts.
        Assert.True(scope.Reads(null!, ScanPurpose.Services));
        Assert.False(scope.Reads(null!, ScanPurpose.Hosts));
        Assert.True(scope.Reads("arch", ScanPurpose.Hosts));
        Assert.True(scope.Reads("new", ScanPurpose.Services));
        Assert.False(scope.Reads("new", ScanPurpose.Hosts));

        // Turning off every remaining choice leaves ReadsAnything false.
        viewModel.ActiveDocument.AsServices = false;
        viewModel.Links[0].AsHosts = false;
        viewModel.Links[1].AsServices = false;
        Assert.False(viewModel.ReadsAnything);
    }

    /// <summary>
    /// Dialogs default to a fresh recorder, there is no registration, and consent is only wired
    /// when a store is given.
    /// </summary>
    private static ProjectSettingsViewModel Settings(
        Func<AssessmentSettings, bool> save, Dialogs? dialogs = null, ITelemetryConsentStore? consent = null) =>
        new(dialogs ?? new Dialogs(), new SilentLogger(), save, register: null, consent);

    private sealed class Dialogs : IDialogService
    {
        public List<string> Warnings { get; } = new();
        public Task ShowInfoAsync(string title, string message) => Task.CompletedTask;
        public Task ShowWarningAsync(string title, string message) { Warnings.Add(message); return Task.CompletedTask; }
        public Task<bool> ConfirmAsync(string title, string message, string acceptText, string cancelText) => Task.FromResult(true);
        public Task<string?> PickSaveFileAsync(string title, string filter, string defaultFileName) => Task.FromResult<string?>(null);
        public Task<string?> PickOpenFileAsync(string title, string filter) => Task.FromResult<string?>(null);
    }

    private sealed class ConsentStore : ITelemetryConsentStore
    {
        private readonly TelemetryConsent _consent;
        private readonly string _version;

        public ConsentStore(TelemetryConsent consent, string version) { _consent = consent; _version = version; }

        /// <summary>
        /// Records each Save call's consent and version, dropping the timestamp.
        /// </summary>
        public List<(TelemetryConsent Consent, string? Version)> Saved { get; } = new();
        public TelemetryConsent Load() => _consent;
        public string AcceptedVersion() => _version;
        public void Save(TelemetryConsent consent, string acceptedVersion, DateTimeOffset acceptedUtc) => Saved.Add((consent, acceptedVersion));
    }

    private sealed class SilentLogger : IAppLogger
    {
        public void Debug(string message) { }
        public void Info(string message) { }
        public void Warn(string message) { }
        public void Error(string message, Exception? exception = null) { }
        public IAppLogger ForScope(string scope) => this;
    }
}
