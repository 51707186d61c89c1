using Autodesk.Revit.UI;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.Revit.Commands;
using BWICCompliance.UI.Services;
using BWICCompliance.UI.ViewModels;
using Xunit;
using Xunit.Abstractions;

namespace BWICCompliance.Tests.Jobs;

/// <summary>
/// Compliance Dashboard behind the licence gate, in ShowDashboardCommand's and DashboardWindowHost's order, over a scan
/// of examples/models/small.json (five openings: four in the EI 60 wall on Level 1, one in the REI 90 slab on Level 2).
/// </summary>
[Collection(AddinCollection.Name)]
public class DashboardJobTests
{
    private readonly ITestOutputHelper _output;

    public DashboardJobTests(ITestOutputHelper output) => _output = output;

    [Fact]
    public async Task DashboardCountsTheCachedRunListsWhatTheLicenceAllowsAndShowsTheChosenOpening()
    {
        using var addin = new AddinHarness();
        addin.Open(AddinHarness.Model("small.json"));
        string projectId = addin.Get<IRevitSession>().ActiveDocumentGuid!;

        // The harmless mistake: nothing assessed yet is a dialog and Cancelled, and no window.
        var (result, shown) = addin.Execute<ShowDashboardCommand>();
        Assert.Equal(Result.Cancelled, result);
        Assert.Contains("Nothing has been assessed yet.", shown);

        // After a scan the command goes on to the window, which is where WPF (absent here) is first touched.
        Assert.True(addin.Scan().Succeeded);
        var window = Assert.Throws<FileNotFoundException>(() => addin.Execute<ShowDashboardCommand>());
        Assert.Contains("PresentationFramework", window.Message);

        // DashboardWindowHost.Show: the view model over the cached run.
        Assert.True(addin.Get<ComplianceRunCache>().TryGet(projectId, out var run));
        var packages = DashboardWindowHost.ReadPackages(addin.Services);
        var dashboard = DashboardWindowHost.ViewModel(addin.Services, run, packages, new NoDialogs());
        _output.WriteLine(dashboard.Headline + " " + string.Join(", ", dashboard.StatusTotals.Select(t => t.Label + " " + t.Count)));
        Assert.Equal(5, dashboard.Total);
        Assert.Equal(5, dashboard.StatusTotals.Single(t => t.Status == ComplianceStatus.NoTestedSystemFound).Count);
        Assert.Equal(5, dashboard.StatusTotals.Sum(t => t.Count));
        Assert.Equal(new[] { "Level 1 4", "Level 2 1" }, dashboard.ByLevel.Select(r => r.Label + " " + r.Total));
        Assert.Equal(new[] { "Duct 2", "No service 1", "Pipe 2" }, dashboard.ByService.Select(r => r.Label + " " + r.Total));
        Assert.Equal(new[] { "EI 60 4", "REI 90 1" }, dashboard.ByFireRating.Select(r => r.Label + " " + r.Total));
        Assert.Equal(5, dashboard.BlockingReasons.Single().Openings);

        // The stand-in licence grants no export allowance: no opening is listed, all five are counted on the enable row.
        Assert.Empty(dashboard.Rows);
        Assert.StartsWith("5 openings not listed.", dashboard.EnableText);
        // A filter narrows the openings asked for; the totals still count the whole run.
        dashboard.LevelFilter = "Level 2";
        Assert.StartsWith("1 opening not listed.", dashboard.EnableText);
        Assert.Contains("4 hidden by the filter", dashboard.ListSummary);
        Assert.Equal(5, dashboard.Total);

        // Selecting an opening (as its row would be) goes through the ExternalEvent to RevitElementSelector.
        var chosen = run.Assessed.Single(a => a.Configuration.Opening.OpeningMark == "BW-02");
        dashboard.SelectedRow = new DashboardRow(chosen, run.Names, packages);
        var showing = dashboard.ShowInModelCommand.ExecuteAsync(null);
        Assert.False(showing.IsCompleted);
        addin.Pump(showing);
        var ui = addin.Ui.ActiveUIDocument!;
        Assert.Equal(302, ui.Selection.GetElementIds().Single().Value);
        var corners = ui.GetOpenUIViews().Single().GetZoomCorners();
        Assert.Equal(2300 / 304.8 - 3, corners[0].X, 3);
        Assert.Equal(2700 / 304.8 + 3, corners[1].X, 3);
        Assert.Equal("Showing opening BW-02 in the model.", dashboard.StatusMessage);

        // A second scan without Level 2's opening replaces the cached run; Refresh reloads the open dashboard with it.
        Assert.True(addin.Scan(setup => setup.SetSelection(setup.Openings.Where(o => o.LevelName == "Level 2"), false)).Succeeded);
        Assert.True(addin.Get<ComplianceRunCache>().TryGet(projectId, out var second));
        dashboard.Load(second.Assessed, second.Names, second.Context, packages);
        _output.WriteLine(dashboard.Headline);
        Assert.Equal(4, dashboard.Total);
        Assert.Null(dashboard.LevelFilter);
        Assert.Equal(new[] { "EI 60 4" }, dashboard.ByFireRating.Select(r => r.Label + " " + r.Total));
        Assert.StartsWith("4 openings not listed.", dashboard.EnableText);
    }
}
