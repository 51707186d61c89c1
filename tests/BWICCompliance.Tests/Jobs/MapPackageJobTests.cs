using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.Export;
using BWICCompliance.Revit.Commands;
using BWICCompliance.UI.Services;
using BWICCompliance.UI.ViewModels;
using Xunit;
using Xunit.Abstractions;

namespace BWICCompliance.Tests.Jobs;

/// <summary>
/// Map Package behind the licence gate, in MapPackageCommand's and MapPackageWindowHost's order, over a scan of
/// examples/models/small.json: two of its opening families are mapped to packages and written into the model.
/// </summary>
[Collection(AddinCollection.Name)]
public class MapPackageJobTests
{
    private const string Round = "BWIC Opening - Round";           // 301 (Level 1) and 305 (Level 2)
    private const string Rectangular = "Generic Opening Rectangular"; // 302

    private readonly ITestOutputHelper _output;

    public MapPackageJobTests(ITestOutputHelper output) => _output = output;

    [Fact]
    public void TwoFamiliesMappedAreWrittenOntoTheirOpeningsAndNamedByTheDashboardAndTheExport()
    {
        using var addin = new AddinHarness();
        var document = addin.Open(AddinHarness.Model("small.json"));
        string projectId = addin.Get<IRevitSession>().ActiveDocumentGuid!;

        // The harmless mistake the host checks for: before a scan there is nothing to map, and it says why (the command
        // shows that under "There is nothing to map yet." and opens no window).
        var dialogs = new YesDialogs();
        MapPackageViewModel? map;
        string? problem;
        using (addin.Inline())
        {
            map = MapPackageWindowHost.ViewModel(addin.Services, projectId, dialogs, out problem);
        }
        Assert.Null(map);
        Assert.StartsWith("Run Scan Model first.", problem);

        // After a scan, MapPackageWindowHost.Show's view model: the last run's openings, with what the model holds taken
        // up (nothing yet).
        Assert.True(addin.Scan().Succeeded);
        using (addin.Inline())
        {
            map = MapPackageWindowHost.ViewModel(addin.Services, projectId, dialogs, out problem)!;
        }
        Assert.Null(problem);
        Assert.Equal(new[] { Round, Rectangular, "Builders Work Opening", "Generic Opening Round" }, map.All.Select(r => r.FamilyName).Distinct());
        Assert.Equal(0, map.MappedCount);

        // A package for each of two families, as a user picks each family's rows; each assignment saves the mapping.
        Assign(map, Round, "Mechanical");
        Assign(map, Rectangular, "Electrical");
        Assert.Equal(new[] { "Electrical 1", "Mechanical 2" }, map.Mappings.Select(m => m.Package + " " + m.Openings));
        string mappingFile = Directory.GetFiles(addin.Root, "package-mapping.json", SearchOption.AllDirectories).Single();
        Assert.Equal("Electrical", addin.Get<Core.Ports.Data.IProjectSettingsStore>().LoadPackageMappings(projectId)
            .PackageFor(document.GetElement(new ElementId(302)).UniqueId));

        // Write to File, from the window: through the ExternalEvent, the parameter is created, then the packages written.
        addin.Pump(map.WriteToFileAsync());
        foreach (var line in dialogs.Shown) _output.WriteLine(line);
        Assert.Equal(new[]
        {
            "Package parameter? 'BWIC Package' is not a parameter in this project yet. It can be created as a text instance parameter on Generic Models.",
            "Write to File? 3 openings get their package written into 'BWIC Package'.",
        }, dialogs.Shown.Where(s => s.Contains('?')));
        Assert.StartsWith("Write to File: 3 packages written, 0 already as mapped, 0 could not be written.", dialogs.Shown.Last());
        Assert.Equal("Wrote 3 packages.", map.StatusText);

        // The shared parameter file holds the definition, the user's own file setting is put back, and the model holds
        // each mapped package on its opening and none on the two unmapped ones.
        Assert.Contains("\tBWIC Package\tTEXT\t", File.ReadAllText(Path.Combine(addin.UserDataDirectory, "shared-parameters", "BWICCompliance-SharedParameters.txt")));
        Assert.Equal(string.Empty, document.Application.SharedParametersFilename);
        var held = new[] { 301, 302, 303, 304, 305 }.Select(id => id + " " + document.GetElement(new ElementId(id)).LookupParameter("BWIC Package")!.AsString());
        _output.WriteLine(string.Join(", ", held));
        Assert.Equal(new[] { "301 Mechanical", "302 Electrical", "303 ", "304 ", "305 Mechanical" }, held);

        // The dashboard's rows and the export's schedule name each opening's package.
        Assert.True(addin.Get<ComplianceRunCache>().TryGet(projectId, out var run));
        var packages = DashboardWindowHost.ReadPackages(addin.Services);
        var named = run.Assessed.Select(a => new DashboardRow(a, run.Names, packages)).Select(r => r.Mark + " " + r.Package);
        Assert.Equal(new[] { "BW-01 Mechanical", "BW-02 Electrical", "BW-03 ", "BW-04 ", "BW-05 Mechanical" }, named.OrderBy(s => s));
        var schedule = ScheduleBuilder.Build(run.Assessed, run.Names, run.Context, addin.Get<IClock>().UtcNow, packages, condensed: true);
        Assert.Equal(new[] { "BW-01 Mechanical", "BW-02 Electrical", "BW-03 ", "BW-04 ", "BW-05 Mechanical" },
            schedule.Rows.Select(r => r.OpeningMark + " " + r.Responsibility).Distinct().OrderBy(s => s));

        // With the mapping file gone, opening the window again takes the packages back up from the model.
        File.Delete(mappingFile);
        using (addin.Inline())
        {
            map = MapPackageWindowHost.ViewModel(addin.Services, projectId, dialogs, out _)!;
        }
        Assert.Equal(3, map.MappedCount);
        Assert.Equal(new[] { "Electrical 1", "Mechanical 2" }, map.Mappings.Select(m => m.Package + " " + m.Openings));
        Assert.True(File.Exists(mappingFile));
    }

    /// <summary>Selects every row of one family (searching for it, as a user would) and assigns it the package.</summary>
    private static void Assign(MapPackageViewModel map, string family, string package)
    {
        map.ClearSelection();
        map.Search = family;
        map.SelectAll();
        map.PackageName = package;
        map.Assign();
        map.Search = string.Empty;
    }


    /// <summary>A user who says yes to every question; what each dialog said is kept.</summary>
    private sealed class YesDialogs : IDialogService
    {
        public List<string> Shown { get; } = new();
        public Task ShowInfoAsync(string title, string message) { Shown.Add(title + ": " + message); return Task.CompletedTask; }
        public Task ShowWarningAsync(string title, string message) { Shown.Add(title + ": " + message); return Task.CompletedTask; }
        public Task<bool> ConfirmAsync(string title, string message, string acceptText, string cancelText) { Shown.Add(title + "? " + message); return Task.FromResult(true); }
        public Task<string?> PickSaveFileAsync(string title, string filter, string defaultFileName) => Task.FromResult<string?>(null);
        public Task<string?> PickOpenFileAsync(string title, string filter) => Task.FromResult<string?>(null);
    }
}
