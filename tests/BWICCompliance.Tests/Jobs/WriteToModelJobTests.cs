using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Licensing;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.Revit.Commands;
using Xunit;
using Xunit.Abstractions;

namespace BWICCompliance.Tests.Jobs;

/// <summary>
/// Write Results to Model behind the licence gate, in WriteResultsCommand's order, over a scan of Models/write-back.json
/// (small.json with the write-back parameters on four of its five openings, "BWIC Nearest System" on none) and a
/// verified collar in the company library that covers BW-05.
/// </summary>
[Collection(AddinCollection.Name)]
public class WriteToModelJobTests
{
    private readonly ITestOutputHelper _output;

    public WriteToModelJobTests(ITestOutputHelper output) => _output = output;

    [Fact]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "xUnit1031", Justification = "The command blocks on Revit's thread; the inline scope holds only on this thread.")]
    public void ResultsGoIntoTheParametersTheOpeningsCarryAndTheMissingOnesAreReportedNotCreated()
    {
        using var addin = new AddinHarness();
        var document = addin.Open(AddinHarness.Model("write-back.json"));
        string projectId = addin.Get<IRevitSession>().ActiveDocumentGuid!;
        addin.SeedCollar();
        Assert.True(addin.Scan().Succeeded);
        var store = addin.Get<IProjectSettingsStore>();

        // Writing is off: the command offers its two ways (the stand-in's dialog answers as if closed).
        var (result, shown) = addin.Execute<WriteResultsCommand>();
        _output.WriteLine(shown);
        Assert.Equal(Result.Cancelled, result);
        Assert.Contains("Writing results into the model is switched off.", shown);
        var settings = store.LoadParameterWriteSettings(projectId);
        Assert.False(settings.Enabled);

        // Way 1, the shared parameter file, written as the command writes it to the path the save dialog returns.
        string parameterFile = Path.Combine(addin.Root, "BWIC-Compliance-Shared-Parameters.txt");
        File.WriteAllText(parameterFile, SharedParameterFileWriter.Write(settings), Encoding.UTF8);
        var declared = File.ReadAllLines(parameterFile).Where(l => l.StartsWith("PARAM\t")).Select(l => l.Split('\t')).ToList();
        Assert.Equal(15, declared.Count);
        Assert.Contains(declared, p => p[2] == "BWIC Status" && p[3] == "TEXT" && p[1] == SharedParameterFileWriter.DeriveGuid("BWIC Status").ToString());

        // Way 2, switching writing on, saved as the project's parameter-write-back.json.
        settings.Enabled = true;
        store.SaveParameterWriteSettings(projectId, settings);
        Assert.Single(Directory.GetFiles(addin.Root, "parameter-write-back.json", SearchOption.AllDirectories));
        settings = store.LoadParameterWriteSettings(projectId);
        Assert.True(settings.Enabled);

        // Writing on: the stand-in licence refuses the allowance, so the command writes nothing.
        (result, shown) = addin.Execute<WriteResultsCommand>();
        _output.WriteLine(shown);
        Assert.Equal(Result.Cancelled, result);
        Assert.Contains("Writing results is not available on the current licence.", shown);
        Assert.Equal(string.Empty, document.GetElement(new ElementId(305)).LookupParameter("BWIC Status")!.AsString());

        // Behind the gate, in the command's order: the allowance, the plan, the write in one transaction, the summary.
        Assert.True(addin.Get<ComplianceRunCache>().TryGet(projectId, out var run));
        var subject = LicenceSubject.ReadSafely(addin.Services.GetService(typeof(IProjectIdentityStore)) as IProjectIdentityStore, addin.Logger.Warn);
        Assert.Equal(PermissionCause.NotLicensed, addin.Get<IEntitlementService>().AllowanceForExport(subject.ProjectId, run.Assessed.Count).Permission.Cause);
        var plan = new ParameterWritePlanner(settings).Plan(run.Assessed, run.Names, run.Context?.Versions, run.StoredUtc);
        _output.WriteLine(plan.Describe());
        Assert.Equal(5, plan.Writes.Count);
        ParameterWriteReport report;
        using (addin.Inline())
        {
            report = addin.Get<IParameterWriter>().WriteAsync(plan.Writes, settings).GetAwaiter().GetResult();
        }
        _output.WriteLine(report.Headline + "\n" + report.Describe());
        addin.Get<ParameterWriteCache>().Store(projectId, new ParameterWriteSummary(addin.Get<IClock>().UtcNow,
            addin.Get<IUserContext>().DisplayName, report.OpeningsWritten, report.ValuesWritten, report.ValuesFailed,
            settings.Active().Select(m => m.ParameterName).ToList()));

        // The openings hold the values; BW-04 has none and gained none, and "BWIC Nearest System" was made on none.
        string Held(int id, string name) => document.GetElement(new ElementId(id)).LookupParameter(name)?.AsString() ?? "(none)";
        foreach (int id in new[] { 301, 302, 303, 304, 305 })
        {
            _output.WriteLine(id + ": " + string.Join(" | ", settings.Active().Select(m => m.ParameterName + "=" + Held(id, m.ParameterName))));
        }
        var slab = run.Assessed.Single(a => a.Configuration.Opening.OpeningMark == "BW-05");
        Assert.Equal("ACME-PC-110", slab.Covering.SystemReference);
        Assert.Equal(slab.Result.StatusText, Held(305, "BWIC Status"));
        Assert.Equal("ACME-PC-110", Held(305, "BWIC Tested System"));
        Assert.Equal("TR-2024-110", Held(305, "BWIC Evidence Reference"));
        Assert.Equal(run.Context!.Versions.DatabaseVersion, Held(301, "BWIC Database Version"));
        Assert.Equal(run.Assessed.Single(a => a.Configuration.Opening.OpeningMark == "BW-01").Result.Reason, Held(301, "BWIC Reason"));
        Assert.All(settings.Active(), m => Assert.Null(document.GetElement(new ElementId(304)).LookupParameter(m.ParameterName)));
        Assert.Equal("(none)", Held(305, "BWIC Nearest System"));

        // What could not be written is reported: BW-04's fifteen values and the parameter no opening carries.
        Assert.True(report.Committed);
        Assert.Equal(4, report.OpeningsWritten);
        Assert.Equal(new[] { "BWIC Nearest System" }, report.MissingParameters);
        Assert.Equal(15 + 4, report.ValuesFailed);
        Assert.Contains("BW-04: BWIC Status - the parameter is not on this opening.", report.Describe());
        Assert.True(addin.Get<ParameterWriteCache>().TryGet(projectId, out var summary));
        Assert.Equal((4, report.ValuesWritten, 19), (summary.OpeningsWritten, summary.ValuesWritten, summary.ValuesFailed));

        // Written again, every value already holds: nothing is rewritten.
        using (addin.Inline())
        {
            report = addin.Get<IParameterWriter>().WriteAsync(plan.Writes, settings).GetAwaiter().GetResult();
        }
        Assert.Equal((0, 4 * 14), (report.ValuesWritten, report.ValuesSkipped));
    }
}
