using System.Reflection;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Platform;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Revit.Application;
using BWICCompliance.Revit.Commands;
using BWICCompliance.UI.Services;
using BWICCompliance.UI.ViewModels;
using Xunit;
using Xunit.Abstractions;

namespace BWICCompliance.Tests.Jobs;

/// <summary>
/// Assessment History behind the licence gate, in ShowAssessmentHistoryCommand's and HistoryWindowHost's order: the records
/// Record Assessment kept beside a copy of examples/models/small.json, listed and compared.
/// </summary>
[Collection(AddinCollection.Name)]
public class AssessmentHistoryJobTests
{
    private readonly ITestOutputHelper _output;

    public AssessmentHistoryJobTests(ITestOutputHelper output) => _output = output;

    [Fact]
    public async Task TwoRecordsAreListedAndTheirComparisonNamesTheChangedOpeningAndTheMovedLibrary()
    {
        using var addin = new AddinHarness();
        string project = Directory.CreateDirectory(Path.Combine(addin.Root, "Project")).FullName;
        string model = Path.Combine(project, "small.json");
        File.Copy(AddinHarness.Model("small.json"), model);
        addin.Open(model);

        // No record yet: the list is empty and says so.
        var empty = Show(addin);
        Assert.True(empty.IsEmpty);
        Assert.Equal(empty.EmptyText, empty.StatusMessage);

        // The first record, then a larger cold-water pipe through BW-01 (same ids) and a verified wrap for copper
        // pipes added to the company library, then the second record.
        Assert.NotNull(addin.Scan().Run);
        Record(addin);
        var clock = addin.Get<IClock>();
        long second = clock.UtcNow.ToUnixTimeSeconds();
        File.WriteAllText(model, File.ReadAllText(model).Replace(
            "\"end\": [1000, 1000, 1200], \"diameter\": 50, \"outerDiameter\": 54", "\"end\": [1000, 1000, 1200], \"diameter\": 67, \"outerDiameter\": 76"));
        addin.Ui.CloseActiveDocument();
        addin.Open(model);
        addin.SeedCopperPipeWrap();
        while (clock.UtcNow.ToUnixTimeSeconds() == second) Thread.Sleep(50);
        Assert.NotNull(addin.Scan().Run);
        Record(addin);

        // Both are listed, newest first, and compared earlier to later.
        var history = Show(addin);
        Assert.Equal("2 recorded assessments.", history.StatusMessage);
        Assert.All(history.Records, r => Assert.Equal(("Beside the model", "5"), (r.Location, r.Openings)));
        history.CompareFirst = history.Records[1];
        history.CompareSecond = history.Records[0];
        history.CompareCommand.Execute(null);
        _output.WriteLine(history.ComparisonSummary);
        foreach (var c in history.Changes) _output.WriteLine($"  {c.OpeningId} {c.Level}: {c.Before} -> {c.After} ({c.Change})");
        // BW-01 (Level 1) changed result and configuration; BW-05 (Level 2) changed result only, as the library moved.
        Assert.Equal(new[] { "Level 1 Result and configuration", "Level 2 Result" }, history.Changes.Select(c => c.Level + " " + c.Change));
        Assert.All(history.Changes, c => Assert.Equal(("No Tested System Found", "Outside Tested Scope"), (c.Before, c.After)));
        Assert.Contains("3 openings are unchanged.", history.ComparisonSummary);
        Assert.Contains("The ruleset did not move.", history.ComparisonSummary);
        Assert.Contains("The library moved (0 → 1).", history.ComparisonSummary);

        // Showing the changed opening of the later record goes through the ExternalEvent to RevitElementSelector.
        history.SelectedRecord = history.Records[1];
        _output.WriteLine("BW-01 then: " + history.Openings.Single(o => o.ElementId == "301").Opening.ModelConfiguration);
        history.SelectedRecord = history.Records[0];
        history.SelectedOpening = history.Openings.Single(o => o.OpeningId == history.Changes[0].OpeningId);
        _output.WriteLine(history.RecordDetail + "\nBW-01 now: " + history.SelectedOpening.Opening.ModelConfiguration + ": " + history.SelectedOpening.Reason);
        var showing = history.ShowInModelCommand.ExecuteAsync(null);
        addin.Pump(showing);
        Assert.Equal(301, addin.Ui.ActiveUIDocument!.Selection.GetElementIds().Single().Value);
        Assert.Equal("Showing the opening in the model.", history.StatusMessage);
    }

    /// <summary>
    /// ShowAssessmentHistoryCommand's body runs to the window, where WPF (absent here) is first touched; behind it, as the
    /// command and HistoryWindowHost do, the store lists this model's records and the view model loads them.
    /// </summary>
    private static AssessmentHistoryViewModel Show(AddinHarness addin)
    {
        using (addin.Inline())
        {
            var body = typeof(ShowAssessmentHistoryCommand).GetMethod("ExecuteCore", BindingFlags.Instance | BindingFlags.NonPublic)!;
            var window = Assert.Throws<TargetInvocationException>(() => body.Invoke(new ShowAssessmentHistoryCommand(), new object[] { addin.CommandData, addin.Services, addin.Logger }));
            Assert.Contains("PresentationFramework", Assert.IsType<FileNotFoundException>(window.InnerException).Message);
        }
        var session = addin.Get<Core.Ports.Revit.IRevitSession>();
        var store = new FileAuditTrailStore(session.ActiveDocumentPath, AddinPaths.UserDataDirectory);
        return HistoryWindowHost.ViewModel(addin.Services, store.List(), store.FolderFor(), new NoDialogs());
    }

    /// <summary>RecordAssessmentCommand's body, as BwicCommandBase runs it once its checks have passed.</summary>
    private static void Record(AddinHarness addin)
    {
        Assert.Equal(Result.Succeeded, addin.Execute<RecordAssessmentCommand>().Result);
    }
}
