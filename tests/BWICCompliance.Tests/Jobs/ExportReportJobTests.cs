using System.Text;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Model.Licensing;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.Export;
using BWICCompliance.Export.Writers;
using BWICCompliance.Revit.Commands;
using BWICCompliance.UI.ViewModels;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;
using Xunit.Abstractions;

namespace BWICCompliance.Tests.Jobs;

/// <summary>
/// Export Report behind the licence gate, in ExportReportCommand's order, over a scan of examples/models/small.json
/// (five openings, BW-01 to BW-05; nothing in the library, so none is covered).
/// </summary>
[Collection(AddinCollection.Name)]
public class ExportReportJobTests
{
    private readonly ITestOutputHelper _output;

    public ExportReportJobTests(ITestOutputHelper output) => _output = output;

    [Fact]
    public void ExportWritesTheCachedRunWithItsPackagesAndVersionsAsCsvOrWorkbook()
    {
        using var addin = new AddinHarness();
        addin.Open(AddinHarness.Model("small.json"));
        string projectId = addin.Get<IRevitSession>().ActiveDocumentGuid!;

        // Nothing assessed yet: a dialog and Cancelled. After a scan the command goes on to its options window, where
        // WPF (absent here) is first touched.
        var (result, shown) = addin.Execute<ExportReportCommand>();
        Assert.Equal(Result.Cancelled, result);
        Assert.Contains("Nothing has been assessed yet.", shown);
        Assert.True(addin.Scan().Succeeded);
        Assert.Contains("PresentationFramework", Assert.Throws<FileNotFoundException>(() => addin.Execute<ExportReportCommand>()).Message);

        // Behind the window: the cached run and the project's package mappings (BW-01 given to Plumbing, as Map
        // Package saves it).
        Assert.True(addin.Get<ComplianceRunCache>().TryGet(projectId, out var run));
        var store = addin.Get<IProjectSettingsStore>();
        var mappings = store.LoadPackageMappings(projectId);
        mappings.Assign(run.Assessed.Single(a => a.Configuration.Opening.OpeningMark == "BW-01").Configuration.Opening.Ref.UniqueId,
            "Plumbing", "BWIC opening", "Round");
        store.SavePackageMappings(projectId, mappings);
        var packages = store.LoadPackageMappings(projectId);

        var files = new Dictionary<ExportReportKind, string>
        {
            [ExportReportKind.Standard] = Path.Combine(addin.Root, "small — BWIC schedule.csv"),
            [ExportReportKind.Extended] = Path.Combine(addin.Root, "small — BWIC schedule.xlsx"),
        };
        foreach (var (kind, path) in files)
        {
            var schedule = ScheduleBuilder.Build(run.Assessed, run.Names, run.Context, addin.Get<IClock>().UtcNow, packages,
                condensed: kind == ExportReportKind.Standard);
            Assert.Equal(5, schedule.ResultCount);

            // The stand-in licence refuses the export, so the command stops before the save dialog and writes nothing.
            var subject = LicenceSubject.ReadSafely(addin.Services.GetService(typeof(IProjectIdentityStore)) as IProjectIdentityStore, addin.Logger.Warn);
            var allowance = addin.Get<IEntitlementService>().AllowanceForExport(subject.ProjectId, schedule.ResultCount);
            Assert.Equal(PermissionCause.NotLicensed, allowance.Permission.Cause);
            Assert.Equal(0, allowance.Granted);

            // Allowed, the file goes to the path the save dialog returns, its extension picking the writer.
            if (path.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                File.WriteAllText(path, CsvScheduleWriter.Write(schedule), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
            else
                XlsxScheduleWriter.Write(schedule, path);
        }

        // The CSV (standard kind): BOM, the run's ruleset and library, a row per opening, BW-01's package; no
        // elements-tested section.
        var csv = File.ReadAllBytes(files[ExportReportKind.Standard]);
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, csv[..3]);
        var lines = Encoding.UTF8.GetString(csv[3..]).Split("\r\n");
        _output.WriteLine(string.Join("\n", lines.Take(8)));
        Assert.Contains("\"Ruleset\",\"" + run.Context.RulesetReference + "\"", lines);
        Assert.Contains("\"Library\",\"" + run.Context.Versions.DatabaseVersion + "\"", lines);
        Assert.StartsWith("\"Library\",\"0 systems, sha256:", lines.Single(l => l.StartsWith("\"Library\"")));
        Assert.Equal(new[] { "BW-01", "BW-02", "BW-03", "BW-04", "BW-05" }, lines.Where(l => l.StartsWith("\"BW-")).Select(l => l[1..6]));
        Assert.EndsWith("\"Plumbing\",\"\"", lines.Single(l => l.StartsWith("\"BW-01\"")));
        Assert.DoesNotContain("\"PENETRATIONS TESTED\"", lines);

        // The workbook (extended kind), opened with the package: every sheet carries the versions, and the data-quality
        // sheet lists the five elements tested, the heating pipe clear of BW-01 among them, uncounted.
        using var workbook = SpreadsheetDocument.Open(files[ExportReportKind.Extended], false);
        var sheets = workbook.WorkbookPart!.Workbook.Sheets!.Elements<Sheet>().ToDictionary(s => s.Name!.Value!,
            s => ((WorksheetPart)workbook.WorkbookPart.GetPartById(s.Id!.Value!)).Worksheet.Descendants<Row>()
                .Select(r => r.Elements<Cell>().Select(c => c.InnerText).ToArray()).Where(r => r.Length > 0).ToList());
        Assert.Equal(new[] { "Schedule", "Data quality", "Evidence" }, sheets.Keys);
        Assert.All(sheets.Values, rows => Assert.Contains(rows, r => r.SequenceEqual(new[] { "Ruleset", run.Context.RulesetReference })));
        Assert.Equal(5, sheets["Schedule"].Count(r => r[0].StartsWith("BW-")));
        var tested = sheets["Data quality"].Where(r => r.Length == PenetrationRow.Headings.Count && r[0].StartsWith("BW-")).ToList();
        Assert.Equal(5, tested.Count);
        Assert.Equal("No", tested.Single(r => r[5] == "LTHW 1")[10]);
        Assert.Contains(sheets["Evidence"], r => r[0].StartsWith("No tested system in this schedule covers an opening"));
    }
}
