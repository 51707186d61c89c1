using Autodesk.Revit.UI;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Platform;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.Revit.Commands;
using BWICCompliance.UI.Services;
using BWICCompliance.UI.ViewModels;
using Xunit;
using Xunit.Abstractions;

namespace BWICCompliance.Tests.Jobs;

/// <summary>
/// Scan Model, behind the licence gate, in ScanModelCommand's order, on Models/scan-job.json (four openings: two with a
/// pipe through them, one with only a busbar the scan does not search, one empty).
/// </summary>
[Collection(AddinCollection.Name)]
public class ScanModelJobTests
{
    private readonly ITestOutputHelper _output;

    public ScanModelJobTests(ITestOutputHelper output) => _output = output;

    [Fact]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "xUnit1031", Justification = "The command blocks on Revit's thread; the inline scope holds only on this thread.")]
    public void ScanFindsTheOpeningsAndTheCheckSortsThemAgainstTheCompanyLibrary()
    {
        using var addin = new AddinHarness();
        addin.Open(AddinHarness.Model("scan-job.json"));
        var collar = addin.SeedCollar();
        // As BwicCommandBase.Execute: the gate stays shut here, and ExecuteCore runs in an inline scope.
        Assert.False(addin.Get<IEntitlementService>().MayRunScan(null).IsAllowed);
        using var inline = addin.Inline();
        string projectId = addin.Get<IRevitSession>().ActiveDocumentGuid!;
        var store = addin.Get<IProjectSettingsStore>();
        // As saved from Project Settings: a host construction read from the type's layers (medium confidence) is
        // accepted where the ruleset asks for an exact value.
        store.SaveAssessmentSettings(projectId, new AssessmentSettings { AcceptLowerConfidence = true, AcceptedConfidence = ParseConfidence.Medium });

        // ScanSetupWindowHost.Ask: the offer, the view model on the remembered scope, the confirmed choice saved.
        var offer = addin.Get<IScanScopeProvider>().OfferAsync(default).GetAwaiter().GetResult();
        Assert.Equal(4, offer.Openings.Count);
        Assert.Empty(offer.Links);
        Assert.Contains(offer.Categories, c => c.CategoryName == "OST_GenericModel");
        var intersection = store.LoadIntersectionSettings(projectId);
        var setup = new ScanSetupViewModel(offer, store.LoadScanScope(projectId), intersection);
        var settings = setup.ToSettings();
        store.SaveScanScope(projectId, settings);
        if (setup.ApplyServiceCategories(intersection)) store.SaveIntersectionSettings(projectId, intersection);
        Assert.Equal(settings.OpeningCategories, store.LoadScanScope(projectId).OpeningCategories);

        // ModelScanService.ScanAsync, cached raw.
        var progress = new CollectingProgressReporter();
        var result = addin.Get<ModelScanService>().ScanAsync(projectId, progress, settings).GetAwaiter().GetResult();
        addin.Get<ScanResultCache>().Store(projectId, result);
        foreach (var c in result.Configurations)
        {
            _output.WriteLine($"{c.Opening.OpeningMark}: host {c.Host?.Ref.Id} {c.Host?.TypeName} ({c.Host?.Kind}, {c.Host?.ResolvedBy}, {c.Host?.FireRating}); through: "
                + string.Join(", ", c.Penetrations.Select(p => $"{p.Service.SystemName} {p.Outcome}"))
                + $"; free edge {c.Proximity.FreeEdge?.Distance}, slab {c.Proximity.Slab?.Distance}, next opening {c.OpeningSeparation?.Distance}; {c.UnsearchedNote}");
        }
        var found = result.Configurations.ToDictionary(c => c.Opening.OpeningMark);
        Assert.Equal(new[] { "BW-01", "BW-04", "BW-05", "BW-06" }, found.Keys.OrderBy(k => k));
        Assert.Equal(HostKind.Floor, found["BW-05"].Host!.Kind);
        Assert.All(found.Where(f => f.Key != "BW-05"), f => Assert.Equal(HostKind.Wall, f.Value.Host!.Kind));
        // The heating pipe 38 mm clear of BW-01 is tested but does not occupy it.
        Assert.Equal(new[] { "DCW 1" }, found["BW-01"].OccupyingPenetrations.Select(p => p.Service.SystemName));
        Assert.Contains(found["BW-01"].Penetrations, p => p.Service.SystemName == "LTHW 1" && !p.OccupiesOpening);
        Assert.Equal(925, found["BW-01"].Proximity.FreeEdge!.Distance!.Value.Millimetres, 1);
        Assert.Equal(1475, found["BW-01"].Proximity.Slab!.Distance!.Value.Millimetres, 1);
        // What the scan did not search is noticed where it runs through a blank opening, and the opening itself is not.
        Assert.True(found["BW-04"].IsBlank && found["BW-06"].IsBlank);
        Assert.Contains("1 element in categories it does not search overlaps it: Electrical Equipment (1) - Busbar Trunking", found["BW-04"].UnsearchedNote);
        Assert.Null(found["BW-06"].UnsearchedNote);
        Assert.True(addin.Get<ScanResultCache>().TryGet(projectId, out var cached, out _) && ReferenceEquals(result, cached));

        // ComplianceCheckRunner.Run, then the run cached under the same id.
        var check = ComplianceCheckRunner.Run(addin.Services, result, addin.Logger);
        Assert.True(check.Succeeded, check.Message);
        addin.Get<ComplianceRunCache>().Store(projectId, check.Run.Assessed, check.Run.Names, check.Run.Context, check.Run.StoredUtc);
        Assert.True(addin.Get<ComplianceRunCache>().TryGet(projectId, out var run));
        var assessed = run.Assessed.ToDictionary(a => a.Configuration.Opening.OpeningMark);
        foreach (var (mark, a) in assessed.OrderBy(a => a.Key))
        {
            _output.WriteLine($"{mark}: {a.Result.Status} [{a.Result.ReasonCode}] {a.Result.Reason} | system: {a.Covering?.SystemReference ?? "-"}"
                + $" | causes: {string.Join("; ", a.Advice.Causes.Select(c => c.Code))} | actions: {string.Join("; ", a.Advice.Actions.Select(x => x.Title))}");
        }

        // The soil stack through the slab matches the verified collar.
        Assert.Equal(ComplianceStatus.Compliant, assessed["BW-05"].Result.Status);
        Assert.Equal(collar.Id, assessed["BW-05"].Covering.Id);
        // The copper pipe through the wall is a pipe the collar was weighed for, but outside its tested scope.
        var copper = assessed["BW-01"];
        Assert.Equal(ComplianceStatus.NonCompliant, copper.Result.Status);
        Assert.Null(copper.Covering);
        Assert.NotEmpty(copper.Advice.Causes);
        Assert.NotEmpty(copper.Advice.Actions);
        // The empty opening is weighed against blank-opening systems only, and the library has none.
        Assert.Equal(ComplianceStatus.NoTestedSystemFound, assessed["BW-06"].Result.Status);
        Assert.Null(assessed["BW-06"].Covering);

        // ScanWindowHost.Show: the report on this scan, with the check's message.
        var report = new ScanReportViewModel(new NoDialogs(), addin.Logger);
        report.Load(result, progress.Warnings, check.Message, () => { });
        _output.WriteLine(report.Instruction + " " + report.Headline + " " + report.ComplianceMessage);
        Assert.Equal("4 openings, 2 services through them.", report.Instruction);
        Assert.StartsWith("2 services found in 2 openings; 2 openings carry no service.", report.Headline);
        Assert.Contains(report.Sections, s => s.Title == "Summary");
        Assert.True(report.CanOpenDashboard);
        Assert.Contains("1 verified system", report.ComplianceMessage);
    }

    [Fact]
    public void AScanOfTheActiveDocumentReadForNeitherHostsNorServicesCompletesAndReportsItsOpenings()
    {
        using var addin = new AddinHarness();
        addin.Open(AddinHarness.Model("scan-job.json"));

        // The setup window with HOSTS and SERVICES unticked against the open document: it warns, and the scan goes on.
        var check = addin.Scan(setup => setup.ActiveDocument.AsHosts = setup.ActiveDocument.AsServices = false);

        string projectId = addin.Get<IRevitSession>().ActiveDocumentGuid!;
        Assert.True(addin.Get<ScanResultCache>().TryGet(projectId, out var result, out _));
        Assert.Equal(new[] { "BW-01", "BW-04", "BW-05", "BW-06" }, result.Configurations.Select(c => c.Opening.OpeningMark).OrderBy(m => m));
        Assert.All(result.Configurations, c => Assert.Empty(c.Penetrations));
        Assert.All(result.Configurations, c => Assert.Null(c.Host));
        Assert.True(check.Succeeded, check.Message);
    }

    [Fact]
    public void WithNoDocumentOpenTheCommandSaysSoAndCancels()
    {
        using var addin = new AddinHarness();
        // BwicCommandBase.Execute checks the licence first and then runs ExecuteCore in the inline scope; the
        // command's own check is the first thing ExecuteCore does.
        var (result, dialogs) = addin.Execute<ScanModelCommand>();

        Assert.Equal(Result.Cancelled, result);
        Assert.Contains("No document is open.", dialogs);
    }
}
