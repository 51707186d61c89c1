/*
 * Runs the file-based store against a fresh temporary folder with a Project subfolder for the
 * model. A separate user-data path is used when records cannot be written beside the model. The
 * helper below builds an assessment whose recorded openings all share fixed text, versions and a
 * fixed UTC time, so the JSON can be checked field by field. Dispose deletes the whole tree after
 * each test.
 */
using System.Text.Json;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Platform;
using Xunit;

namespace BWICCompliance.Tests;

/// <summary>
/// The assessment record on disk: never overwritten, kept beside the model where it can be, and
/// written in the shape the audit-trail reader reads back.
/// </summary>
public sealed class AuditTrailStoreTests : IDisposable
{
    /// <summary>
    /// A new GUID per instance keeps tests that run at the same time from sharing files.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "bwic-audit-" + Guid.NewGuid().ToString("N"));

    public AuditTrailStoreTests()
    {
        // Only the folder is created; the model file itself is never written, and neither is the
        // user-data folder.
        Directory.CreateDirectory(Path.Combine(_root, "Project"));
    }

    public void Dispose()
    {
        // The recursive delete also removes everything the store wrote, in both places.
        Directory.Delete(_root, recursive: true);
    }

    private string ModelPath => Path.Combine(_root, "Project", "Hospital.rvt");

    private string UserData => Path.Combine(_root, "UserData");

    [Fact]
    public void Saving_a_record_twice_keeps_both_and_never_touches_the_first()
    {
        var store = new FileAuditTrailStore(ModelPath, UserData);

        var first = store.Save(Assessment("A-1", openings: 1));
        string before = File.ReadAllText(first.FilePath);

        // The same assessment id is saved again, with a different opening count.
        var second = store.Save(Assessment("A-1", openings: 2));

        // The second save must get a new file rather than replace the first, and the first file's
        // text must stay byte for byte the same.
        Assert.NotEqual(first.FilePath, second.FilePath);
        Assert.Equal(before, File.ReadAllText(first.FilePath));
        Assert.Equal(2, store.List().Count);
    }

    [Fact]
    public void A_record_goes_beside_the_model_and_falls_back_to_the_user_folder_when_it_cannot()
    {
        // A model path in a writable folder puts the record under the store's folder next to the
        // model.
        var beside = new FileAuditTrailStore(ModelPath, UserData).Save(Assessment("A-1"));
        Assert.True(beside.BesideModel);
        Assert.StartsWith(Path.Combine(_root, "Project", FileAuditTrailStore.FolderName), beside.FilePath);

        // With no model path, the record can only go to the user-data folder.
        var unsaved = new FileAuditTrailStore(null, UserData).Save(Assessment("A-2"));
        Assert.False(unsaved.BesideModel);
        Assert.StartsWith(UserData, unsaved.FilePath);

        // A file where the folder should be makes the model's folder unwritable.
        var blocked = Path.Combine(_root, "Blocked");
        Directory.CreateDirectory(blocked);
        // A file with the folder's name takes the place where the store would create its folder,
        // so writing there fails.
        File.WriteAllText(Path.Combine(blocked, FileAuditTrailStore.FolderName), "not a folder");
        var store = new FileAuditTrailStore(Path.Combine(blocked, "Clinic.rvt"), UserData);
        var fellBack = store.Save(Assessment("A-3"));
        Assert.False(fellBack.BesideModel);
        Assert.StartsWith(UserData, fellBack.FilePath);
        // A-2 also fell back to the user-data folder, yet this store lists only its own A-3
        // record.
        Assert.Single(store.List());
    }

    [Fact]
    public void The_record_is_written_in_the_shape_the_reader_reads()
    {
        var location = new FileAuditTrailStore(ModelPath, UserData).Save(Assessment("A-7", openings: 1));

        using var document = JsonDocument.Parse(File.ReadAllText(location.FilePath));
        var root = document.RootElement;
        Assert.Equal("A-7", root.GetProperty("assessmentId").GetString());
        // The helper's fixed time is written as UTC with a trailing Z.
        Assert.Equal("2026-03-01T12:00:00Z", root.GetProperty("recordedUtc").GetString());
        Assert.Equal("Hospital", root.GetProperty("model").GetProperty("title").GetString());
        // The ruleset field joins the stamp's second and third values with "@".
        Assert.Equal("bwic-default@1.0", root.GetProperty("versions").GetProperty("ruleset").GetString());
        Assert.Equal("42", root.GetProperty("versions").GetProperty("librarySystems").GetString());
        // The summary comes from the assessment's tenth constructor argument.
        Assert.Equal("Lower confidence accepted.", root.GetProperty("whatThisProjectAccepted").GetProperty("summary").GetString());

        var opening = root.GetProperty("openings")[0];
        Assert.Equal("uid-0", opening.GetProperty("openingId").GetString());
        Assert.Equal("Matches Tested System", opening.GetProperty("statusText").GetString());
        Assert.Equal("FS-100", opening.GetProperty("matchedSystemReference").GetString());
        Assert.Equal("annularGap", opening.GetProperty("checks")[0].GetProperty("criterion").GetString());
        Assert.Equal("Test report TR-1", opening.GetProperty("evidence")[0].GetString());
    }

    [Fact]
    public void A_damaged_record_is_listed_as_unreadable_rather_than_lost()
    {
        var store = new FileAuditTrailStore(ModelPath, UserData);
        store.Save(Assessment("A-1"));
        // A broken JSON file is placed in the same folder the store writes to, named like a record
        // with id A-0.
        File.WriteAllText(Path.Combine(store.FolderFor(), "A-0.json"), "{ not json");

        var records = store.List();

        // Both files are listed: the saved A-1 first and readable, then A-0 unreadable, with its
        // id taken from the file name.
        Assert.Equal(2, records.Count);
        Assert.True(records[0].IsReadable);
        Assert.Equal("A-1", records[0].AssessmentId);
        Assert.False(records[1].IsReadable);
        Assert.Equal("A-0", records[1].AssessmentId);
    }

    /// <summary>
    /// The openings count decides how many recorded openings there are; each gets the id "uid-"
    /// plus its index and a single passing annular-gap check.
    /// </summary>
    private static ComplianceAssessment Assessment(string id, int openings = 0)
    {
        var recorded = new List<RecordedOpening>();
        for (int i = 0; i < openings; i++)
        {
            recorded.Add(new RecordedOpening(
                "uid-" + i, "Compliant", "Matches Tested System", "Within the tested scope.", null, "FS-100",
                "Rectangular 300 × 200 mm in a 200 mm blockwork wall", "1234" + i,
                new[] { new RecordedCheck("annularGap", "Annular gap", "Pass", "20 mm", "10–40 mm", null) },
                new[] { "Test report TR-1" }, "Acme", "Level 1", "Blockwork wall", "EI 60", "Pipe [id 55]",
                "uid-" + i, "Hospital"));
        }

        return new ComplianceAssessment(
            id,
            new DateTimeOffset(2026, 3, 1, 12, 0, 0, TimeSpan.Zero),
            "A. Reviewer",
            "project-key",
            "Hospital",
            null,
            "2025",
            new VersionStamp("1.2.3", "bwic-default", "1.0", "sha256:abc", "42", "sha256:def"),
            recorded,
            "Lower confidence accepted.",
            null,
            "A record of what the check concluded.");
    }
}
