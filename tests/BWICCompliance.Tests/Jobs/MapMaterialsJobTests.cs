using Autodesk.Revit.UI;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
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
/// Map Materials from the library window, behind the licence and the "testedDetails" feature, in
/// MapMaterialsWindowHost's order: the sources offered, the survey read through the ExternalEvent (it runs outside a
/// command), the mapping view model the host builds, and the next scan reading what was saved.
/// </summary>
[Collection(AddinCollection.Name)]
public class MapMaterialsJobTests
{
    private readonly ITestOutputHelper _output;

    public MapMaterialsJobTests(ITestOutputHelper output) => _output = output;

    [Fact]
    public async Task MappedNamesClassifyTheNextScansHostAndService()
    {
        using var addin = new AddinHarness();
        addin.Open(AddinHarness.Model("materials.json"));
        string projectId = addin.Get<IRevitSession>().ActiveDocumentGuid!;
        var store = addin.Get<IProjectSettingsStore>();

        // Before: the office's codes say nothing, so BW-01's wall and pipe are read as unknown.
        (HostMaterialFamily Host, ServiceMaterial Service) before = Read(addin, projectId);
        _output.WriteLine($"Before: BW-01 host {before.Host}, service {before.Service}");
        Assert.Equal((HostMaterialFamily.Unknown, ServiceMaterial.Unknown), before);

        var observations = Survey(addin, projectId);
        var dialogs = new Dialogs(Path.Combine(addin.Root, "material-selection.json"));
        var map = MapMaterialsWindowHost.ViewModel(addin.Services, projectId, observations, dialogs);
        _output.WriteLine(map.Summary);
        foreach (var row in map.All)
        {
            _output.WriteLine($"  {row.Side} '{row.MaterialName}': {row.Status} in {row.Where} [{row.ElementIds}]");
        }
        // Every name but the recognised PVC-U is offered; the office's codes are not recognised at all.
        Assert.Equal(new[] { "Concrete, Cast-in-Situ", "Finish F1", "Sand Cement Screed", "WT-04 Core", "Spec P-12" }, map.Rows.Select(r => r.MaterialName));
        Assert.Equal("Not recognised", Row(map, "Spec P-12").Status);

        // The user answers: the wall's core is dense concrete blockwork, the pipe copper.
        Row(map, "WT-04 Core").Construction = HostMaterialFamily.DenseConcreteBlockwork;
        Row(map, "WT-04 Core").IsSelected = true;
        Row(map, "Spec P-12").MeaningKey = MeaningChoice.KeyFor(ServiceMaterial.Copper);
        Row(map, "Spec P-12").IsSelected = true;
        await map.SaveSelectionAsync();
        await map.AddToLibraryAsync();
        _output.WriteLine(map.StatusText);
        Assert.Equal(2, map.TotalAdded);
        Assert.Equal("Mapped", Row(map, "WT-04 Core").Status);
        Assert.Equal("Mapped", Row(map, "Spec P-12").Status);
        var saved = Directory.GetFiles(addin.UserDataDirectory, "*.json", SearchOption.AllDirectories).Select(Path.GetFileName).ToList();
        _output.WriteLine("Saved: " + string.Join(", ", saved));
        Assert.Contains("parameter-mappings.json", saved);
        Assert.Contains("service-classification.json", saved);

        // A second sitting reads the saved mapping back, and the saved selection re-ticks the same answers.
        var again = MapMaterialsWindowHost.ViewModel(addin.Services, projectId, observations, dialogs);
        Assert.Equal(HostMaterialFamily.DenseConcreteBlockwork, Row(again, "WT-04 Core").Construction);
        await again.LoadSelectionAsync();
        _output.WriteLine("Selection: " + again.StatusText);
        Assert.Equal(2, again.ReadyCount);

        // After: the next scan classifies the wall and the pipe with the saved mapping.
        (HostMaterialFamily Host, ServiceMaterial Service) after = Read(addin, projectId);
        _output.WriteLine($"After: BW-01 host {after.Host}, service {after.Service}");
        Assert.Equal((HostMaterialFamily.DenseConcreteBlockwork, ServiceMaterial.Copper), after);
    }

    [Fact]
    public void TickingARowInTheGridAnnouncesTheWindowsCountsWithTheirNewValues()
    {
        using var addin = new AddinHarness();
        addin.Open(AddinHarness.Model("materials.json"));
        string projectId = addin.Get<IRevitSession>().ActiveDocumentGuid!;
        var map = MapMaterialsWindowHost.ViewModel(addin.Services, projectId, Survey(addin, projectId), new Dialogs(addin.Root));
        var announced = new Dictionary<string, object?>();
        map.PropertyChanged += (_, e) => announced[e.PropertyName!] = typeof(MapMaterialsViewModel).GetProperty(e.PropertyName!)!.GetValue(map);

        // The grid's check box sets IsSelected on an unanswered host.
        Row(map, "WT-04 Core").IsSelected = true;

        Assert.Equal(new Dictionary<string, object?> { ["ReadyCount"] = 0, ["UnansweredCount"] = 1, ["TickedHosts"] = 1, ["TickedServices"] = 0 },
            announced);
    }

    /// <summary>The setup window on the sources alone, then the survey of what it chose, as MapMaterialsWindowHost reads it.</summary>
    private static IReadOnlyList<MaterialObservation> Survey(AddinHarness addin, string projectId)
    {
        var store = addin.Get<IProjectSettingsStore>();
        var offer = addin.Pump(addin.Get<IScanScopeProvider>().SourcesOnlyAsync());
        var scope = new MapMaterialsSetupViewModel(offer, store.LoadScanScope(projectId)).ToSettings();
        return addin.Pump(addin.Get<IMaterialSurveyProvider>().SurveyAsync(scope, store.LoadIntersectionSettings(projectId)));
    }

    /// <summary>Scans and reads BW-01's host construction and the material of the service through it.</summary>
    private (HostMaterialFamily, ServiceMaterial) Read(AddinHarness addin, string projectId)
    {
        addin.Scan();
        Assert.True(addin.Get<ScanResultCache>().TryGet(projectId, out var result, out _));
        var bw01 = result.Configurations.Single(c => c.Opening.OpeningMark == "BW-01");
        var service = bw01.OccupyingPenetrations.Single().Service.Classification;
        _output.WriteLine($"  host read by {bw01.Host!.MaterialProvenance.Source}; service material rule {service.MaterialRuleId ?? "none"}");
        return (bw01.Host.MaterialFamily, service.Material);
    }

    private static MaterialMapRow Row(MapMaterialsViewModel map, string name) => map.All.Single(r => r.MaterialName == name);


    private sealed class Dialogs : IDialogService
    {
        private readonly string _path;

        public Dialogs(string path) => _path = path;

        public Task ShowInfoAsync(string title, string message) => Task.CompletedTask;
        public Task ShowWarningAsync(string title, string message) => Task.CompletedTask;
        public Task<bool> ConfirmAsync(string title, string message, string acceptText, string cancelText) => Task.FromResult(true);
        public Task<string?> PickSaveFileAsync(string title, string filter, string defaultFileName) => Task.FromResult<string?>(_path);
        public Task<string?> PickOpenFileAsync(string title, string filter) => Task.FromResult<string?>(_path);
    }
}
