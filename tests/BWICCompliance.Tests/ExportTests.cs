/*
 * Tests the compliance schedule export end to end. Each test builds openings with Opening and
 * assesses them through Assess, using the shipped ruleset and advice read from the test output
 * folder. It then builds a schedule with ScheduleBuilder and checks the rows, or the CSV or
 * workbook written from them. Records and Sheets parse the written files back into plain cell text
 * so tests can compare them with the rows the schedule reports. TempFile registers every output
 * path, and Dispose deletes those files after each test.
 */
using System.Text;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Licensing;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;
using BWICCompliance.Export;
using BWICCompliance.Export.Writers;
using BWICCompliance.Rules.Advice;
using BWICCompliance.Rules.Matching;
using BWICCompliance.Rules.Serialisation;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace BWICCompliance.Tests;

/// <summary>
/// The BWIC Compliance Schedule as Export Report makes it: openings assessed by the real engine
/// with the shipped ruleset and advice, projected as the dashboard projects a run, built into a
/// schedule and written as CSV and as an Excel workbook.
/// </summary>
public class ExportTests : IDisposable
{
    /// <summary>
    /// A fixed timestamp passed to every build, so no schedule depends on the clock.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2026, 3, 1, 12, 0, 0, TimeSpan.Zero);
    private static readonly VersionStamp Stamp = new("1.4.0", "bwic-default", "1.0.0", "sha256:rules", "1", "sha256:library");
    /// <summary>
    /// Paths handed out by TempFile; xUnit creates a fresh instance per test, so each test deletes
    /// only its own files.
    /// </summary>
    private readonly List<string> _files = new();

    [Fact]
    public void A_schedule_names_the_package_each_opening_is_mapped_to()
    {
        // Pipes of 28 and 80 mm in the 100 mm opening leave annular gaps of 36 and 10 mm. The
        // third opening's host has no fire rating.
        var (assessed, context) = Assess(Opening("covered", 28), Opening("oversized", 80), Opening("unrated", 28, hostRating: null));
        var packages = new PackageMappingSettings();
        packages.Assign("covered", "Plumbing", "BWIC opening", "Round");
        packages.Assign("oversized", "Mechanical", "BWIC opening", "Round");

        // Passing the package settings is what fills Responsibility; openings missing from them
        // come back with an empty string.
        var schedule = ScheduleBuilder.Build(assessed, LibraryNames.Empty, context, Now, packages, condensed: false);

        Assert.Equal(new[] { ("covered", "Plumbing"), ("oversized", "Mechanical"), ("unrated", "") },
            schedule.Rows.Select(r => (r.OpeningMark, r.Responsibility)));
        // Only the openings still to resolve go back to their package, each with its own.
        Assert.Equal(new[] { ("oversized", "Mechanical"), ("unrated", "") },
            schedule.Responsibility.Select(r => (r.OpeningId, r.Responsibility)));
        // The match names its system and the appendix cites that system's document for it.
        Assert.Equal("TR-001 — Sealant for copper pipes", schedule.Rows[0].TestedSystem);
        // Only the "covered" opening is expected to cite evidence, so the appendix holds exactly
        // one entry.
        Assert.Equal(("TR-001", "covered"), (Assert.Single(schedule.Evidence).DocumentReference, schedule.Evidence[0].CitedFor));
        // ResultCount counts every assessed opening, resolved or not.
        Assert.Equal(3, schedule.ResultCount);
    }

    [Fact]
    public void An_allowance_that_truncates_gives_the_first_openings_and_says_so()
    {
        // ResultCount for these three openings is 3, so granting 2 leaves the last one out.
        var (assessed, context) = Assess(Opening("A", 28), Opening("B", 80), Opening("C", 28, hostRating: null));
        var full = ScheduleBuilder.Build(assessed, LibraryNames.Empty, context, Now, null, condensed: false);
        // Partial(3, 2) grants 2 of 3, which is what sets IsTruncated.
        var allowance = ExportAllowance.Partial(full.ResultCount, 2);
        Assert.True(allowance.IsTruncated);

        // BuildLimited keeps openings in their assessed order up to Granted, so A and B are kept
        // and C is dropped from every section.
        var limited = ScheduleBuilder.BuildLimited(assessed, allowance.Granted, "The trial licence limits one exported file to 2 openings.",
            LibraryNames.Empty, context, Now, null, condensed: false);

        Assert.Null(full.Truncation);
        Assert.Equal(new[] { "A", "B" }, limited.Rows.Select(r => r.OpeningMark));
        Assert.DoesNotContain(limited.Responsibility, r => r.OpeningId == "C");
        // Written 2 plus Omitted 1 equals the 3 assessed.
        Assert.Equal((2, 3, 1), (limited.Truncation!.Written, limited.Truncation.Assessed, limited.Truncation.Omitted));
        // The banner comes straight after the title, ahead of everything else in the file.
        var banner = limited.Preamble()[1];
        Assert.Equal("WARNING", banner[0]);
        Assert.Contains("2 of 3", banner[1]);
        Assert.Contains("limits one exported file to 2 openings", banner[1]);
        // The same row must be the CSV's second record, proving the writer emits the preamble in
        // order.
        Assert.Equal<IEnumerable<string>>(banner, Records(CsvScheduleWriter.Write(limited))[1]);
    }

    [Fact]
    public void Csv_fields_with_commas_quotes_and_line_breaks_come_back_whole()
    {
        // Holds a comma, doubled quotes and a CRLF, each of which would split or corrupt the field
        // if the writer failed to quote it.
        const string mark = "B-1, \"north\"\r\nriser";
        // A field starting with "=" is expected back with a leading apostrophe.
        const string level = "=HYPERLINK(\"x\")";
        var (assessed, context) = Assess(Opening(mark, 80, level: level));
        var packages = new PackageMappingSettings();
        packages.Assign(mark, "Mechanical, \"M&E\"", "BWIC opening", "Round");

        var schedule = ScheduleBuilder.Build(assessed, LibraryNames.Empty, context, Now, packages, condensed: false);
        var records = Records(CsvScheduleWriter.Write(schedule));

        // The row is found by field count and mark, so a broken quote in the mark would leave no
        // match here.
        var row = Assert.Single(records, r => r.Count == ScheduleRow.Headings.Count && r[0] == mark);
        // Every cell must match the schedule's own, apart from the level cell, which carries the
        // apostrophe.
        Assert.Equal(schedule.Rows[0].Cells().Select(c => c == level ? "'" + c : c), row);
        Assert.Equal("Mechanical, \"M&E\"", row[ScheduleRow.Headings.ToList().IndexOf("Responsibility")]);
        // The responsibility section also writes the awkward mark as its first field.
        Assert.Single(records, r => r.Count == ResponsibilityRow.Headings.Count && r[0] == mark);
    }

    [Fact]
    public void The_workbook_opens_with_the_schedule_data_quality_and_evidence_sheets_each_carrying_the_versions()
    {
        var (assessed, context) = Assess(Opening("covered", 28), Opening("oversized", 80));
        var schedule = ScheduleBuilder.Build(assessed, LibraryNames.Empty, context, Now, null, condensed: false);
        var path = TempFile(".xlsx");

        // The writer creates the file at the given path, which TempFile registered for deletion.
        XlsxScheduleWriter.Write(schedule, path);

        var sheets = Sheets(path);
        // Keys are compared in the order Sheets added them, which is workbook order.
        Assert.Equal(new[] { "Schedule", "Data quality", "Responsibility", "Evidence" }, sheets.Keys);
        // The Responsibility sheet is left out of this loop and is not expected to carry the
        // version rows.
        foreach (var sheet in new[] { "Schedule", "Data quality", "Evidence" })
        {
            var rows = sheets[sheet];
            Assert.Contains(new[] { "Ruleset", "bwic-default@1.0.0" }, rows);
            Assert.Contains(new[] { "Plugin", "1.4.0" }, rows);
            Assert.Contains(new[] { "Library", "1 system, sha256:library" }, rows);
        }

        Assert.Contains(ScheduleRow.Headings, sheets["Schedule"]);
        // Skip(1) drops the heading row, which has the same cell count as the data rows.
        Assert.Equal(schedule.Rows.Select(r => r.Cells()), sheets["Schedule"].Where(r => r.Count == ScheduleRow.Headings.Count).Skip(1));
        Assert.Contains(sheets["Evidence"], r => r.Count == EvidenceRow.Headings.Count && r[0] == "TR-001" && r[^1] == "covered");
        // Each opening's single pipe is listed among the elements tested, counted in its opening.
        Assert.Equal(2, sheets["Data quality"].Count(r => r.Count == PenetrationRow.Headings.Count && r[^2] == "Yes"));
    }

    // ---- reading back what was written ----

    /// <summary>The CSV's records, read as RFC 4180 does: quoted fields may hold commas, doubled quotes and line breaks.</summary>
    private static List<List<string>> Records(string csv)
    {
        // A parser that toggles in and out of quotes, gathering characters into field and fields
        // into record.
        var records = new List<List<string>>();
        var record = new List<string>();
        var field = new StringBuilder();
        var quoted = false;
        for (var i = 0; i < csv.Length; i++)
        {
            var c = csv[i];
            if (quoted)
            {
                // Inside quotes a doubled quote yields one quote and ++i steps past its twin; a
                // single quote ends the quoted run. Commas and line breaks inside quotes are kept
                // as text.
                if (c != '"') field.Append(c);
                else if (i + 1 < csv.Length && csv[i + 1] == '"') field.Append(csv[++i]);
                else quoted = false;
            }
            else if (c == '"') quoted = true;
            else if (c == ',') { record.Add(field.ToString()); field.Clear(); }
            else if (c == '\n' || c == '\r')
            {
                // CRLF counts as one break; a lone CR or LF also ends the record.
                if (c == '\r' && i + 1 < csv.Length && csv[i + 1] == '\n') i++;
                record.Add(field.ToString());
                field.Clear();
                // A record is added only when a line break ends it, so text after the last break
                // is not returned.
                records.Add(record);
                record = new List<string>();
            }
            else field.Append(c);
        }
        return records;
    }

    /// <summary>Every sheet of the workbook by name, in workbook order, each as its rows of cell text.</summary>
    private static Dictionary<string, List<IReadOnlyList<string>>> Sheets(string path)
    {
        // Opened read-only; the using disposes the package when the method returns.
        using var document = SpreadsheetDocument.Open(path, false);
        var workbook = document.WorkbookPart!;
        var sheets = new Dictionary<string, List<IReadOnlyList<string>>>();
        foreach (var sheet in workbook.Workbook.Sheets!.Elements<Sheet>())
        {
            // Each sheet entry holds only a relationship id; GetPartById resolves it to the
            // worksheet holding the rows.
            var part = (WorksheetPart)workbook.GetPartById(sheet.Id!.Value!);
            // Cells are read by InnerText in element order, so a row's list has one entry per Cell
            // element present.
            sheets[sheet.Name!.Value!] = part.Worksheet.Descendants<Row>()
                .Select(r => (IReadOnlyList<string>)r.Elements<Cell>().Select(c => c.InnerText).ToList())
                .ToList();
        }
        return sheets;
    }

    private string TempFile(string extension)
    {
        // The GUID keeps names apart when tests run in parallel.
        var path = Path.Combine(Path.GetTempPath(), "bwic-export-" + Guid.NewGuid().ToString("N") + extension);
        _files.Add(path);
        return path;
    }

    public void Dispose()
    {
        // File.Delete does not throw for a path that was never written.
        foreach (var file in _files) File.Delete(file);
    }

    // ---- a run, as Scan Model leaves it ----

    /// <summary>The openings assessed by the engine with the shipped ruleset and advice, projected as the dashboard projects a run.</summary>
    private static (IReadOnlyList<AssessedOpening>, RunContext) Assess(params OpeningConfiguration[] openings)
    {
        // Loads the "bwic-default" ruleset and the advice catalogue from folders copied beside the
        // test assembly; the advice loader's out value is discarded.
        var ruleset = new JsonRulesetProvider(Path.Combine(AppContext.BaseDirectory, "rulesets"), new SilentLogger()).Get("bwic-default");
        var advice = AdviceCatalogue.FromDirectory(Path.Combine(AppContext.BaseDirectory, "advice"), out _);
        // The run sees one library system, CopperPipeSystem, which is why test 4 expects "1
        // system" on the Library line.
        var run = new ComplianceAssessmentRun(new ComplianceRuleEngine(), new RouteToComplianceEngine(advice), new SilentLogger())
            .Run(openings, new[] { RulesEngineTests.CopperPipeSystem() }, ruleset, versions: Stamp);
        // The tests receive the dashboard projection and its run context, not the raw run.
        return (ComplianceDashboardSource.Project(run), ComplianceDashboardSource.ContextOf(run));
    }

    /// <summary>A circular opening of 100 mm in a rated blockwork wall, with one uninsulated copper pipe through it.</summary>
    private static OpeningConfiguration Opening(string id, double pipeMm, string? hostRating = "EI 120", string level = "Level 1")
    {
        // Diameter 100 mm, read from the "Diameter" instance parameter; level defaults to "Level
        // 1".
        var opening = new BwicOpening(new ElementRef(id, 1), id, "BWIC opening", "Round", OpeningShape.Circular,
            DetectionSource.Rule, null, null, null, Length.FromMillimetres(100), null,
            ValueProvenance.FromInstanceParameter("Diameter"), null, null, level, null, null, null, null);
        // A 200 mm masonry wall; a null hostRating leaves the fire rating unset instead of parsing
        // it.
        var host = new HostConstruction(new ElementRef("wall-" + id, 2), HostKind.Wall, "Blockwork 200",
            HostResolutionMethod.RevitHost, HostMaterialFamily.Masonry, ValueProvenance.FromBuiltInParameter("structural material"),
            Length.FromMillimetres(200), ValueProvenance.FromBuiltInParameter("width"),
            hostRating == null ? null : FireRatingParser.Parse(hostRating), Trilean.False);
        var pipe = new PenetratingService(new ElementRef("pipe-" + id, 3),
            new ServiceClassificationResult(ServiceType.Pipe, ParseConfidence.Exact, ServiceMaterial.Copper, ParseConfidence.Exact,
                ServiceFormFactor.Circular, null, null, null, null, null, null),
            Length.FromMillimetres(pipeMm), null, null,
            new InsulationSpec(InsulationKind.None, null, null, InsulationContinuity.NotApplicable,
                ValueProvenance.FromBuiltInParameter("insulation"), false),
            categoryName: "Pipes");
        // A single penetration confirmed as passing through the opening.
        var through = new Penetration(id, pipe, IntersectionOutcome.ConfirmedThrough, null, Trilean.True, null, null, Trilean.True);
        // Half the clearance on each side: 100 mm minus a 28 mm pipe gives 36 mm.
        var gap = Length.FromMillimetres((100 - pipeMm) / 2);
        return new OpeningConfiguration(opening, host, new[] { through }, gap, gap, null,
            ValueProvenance.MeasuredFromGeometry("annular gap"), null, null, null, null, null, null, null, null);
    }

    /// <summary>
    /// Discards every message. ForScope returns the same instance, so scoped loggers are silent
    /// too.
    /// </summary>
    private sealed class SilentLogger : IAppLogger
    {
        public void Debug(string message) { }
        public void Info(string message) { }
        public void Warn(string message) { }
        public void Error(string message, Exception? exception = null) { }
        public IAppLogger ForScope(string scope) => this;
    }
}
