using Autodesk.Revit.UI;
using BWICCompliance.Core.Platform;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Revit.Commands;
using BWICCompliance.Revit.Licensing;
using Xunit;
using Xunit.Abstractions;

namespace BWICCompliance.Tests.Jobs;

/// <summary>
/// Record Assessment, behind the licence gate: RecordAssessmentCommand's body on a model saved in a folder of its own,
/// before and after Scan Model, and the records it leaves beside the model read back as Review History reads them.
/// </summary>
[Collection(AddinCollection.Name)]
public class RecordAssessmentJobTests
{
    private readonly ITestOutputHelper _output;

    public RecordAssessmentJobTests(ITestOutputHelper output) => _output = output;

    [Fact]
    public void EachRecordOfTheLastRunIsWrittenBesideTheModelAndReadsBackWhole()
    {
        using var addin = new AddinHarness();
        // The button's gate stays shut here: everything below runs behind it.
        Assert.False(((RaldaLiaLicenseService)addin.Get<ILicenseService>()).State.IsLicensed);
        string project = Directory.CreateDirectory(Path.Combine(addin.Root, "Project")).FullName;
        string model = Path.Combine(project, "small.json");
        File.Copy(AddinHarness.Model("small.json"), model);
        addin.Open(model);
        string records = Path.Combine(project, FileAuditTrailStore.FolderName, "small");

        // Nothing assessed yet: the command says so and writes nothing.
        var (result, shown) = addin.Execute<RecordAssessmentCommand>();
        Assert.Equal(Result.Cancelled, result);
        Assert.Contains("Nothing has been assessed yet.", shown);
        Assert.False(Directory.Exists(Path.Combine(project, FileAuditTrailStore.FolderName)));

        Assert.NotNull(addin.Scan().Run);
        (result, shown) = addin.Execute<RecordAssessmentCommand>();
        Assert.Equal(Result.Succeeded, result);
        string first = Assert.Single(Directory.GetFiles(records));
        string firstText = File.ReadAllText(first);
        (result, shown) = addin.Execute<RecordAssessmentCommand>();
        Assert.Equal(Result.Succeeded, result);
        Assert.Contains("Recorded 5 openings as BWIC-", shown);
        _output.WriteLine(shown + firstText);

        // Both stand, the first as it was, and each reads back whole.
        Assert.Equal(2, Directory.GetFiles(records).Length);
        Assert.Equal(firstText, File.ReadAllText(first));
        var reader = addin.Get<IRecordedAssessmentReader>();
        foreach (string file in Directory.GetFiles(records))
        {
            var read = reader.Read(file);
            Assert.Equal(Path.GetFileNameWithoutExtension(file), read.AssessmentId);
            Assert.Equal("Small BWIC example", read.ProjectTitle);
            Assert.Equal("bwic-default@1.0.0", read.Ruleset);
            Assert.Equal("0", read.LibrarySystems);
            Assert.StartsWith("sha256:", read.LibraryHash);
            Assert.Equal(5, read.Openings.Count);
            var slab = read.Openings.Single(o => o.ElementId == "305");
            Assert.Equal(("NoTestedSystemFound", "NO_SYSTEM_FOR_SERVICE_TYPE", "REI 90", "Level 2"),
                (slab.Status, slab.ReasonCode, slab.FireRating, slab.Level));
            Assert.Contains("[id 402]", slab.Services);
        }
    }
}
