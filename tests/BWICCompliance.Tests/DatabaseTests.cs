/*
 * Exercises the database-side stores against real files in a temporary folder. The SQLite
 * tested-systems library is opened over a global file and a company file. The JSON
 * project-settings store and the material-selection store are checked, and an audit trail written
 * by FileAuditTrailStore is read back through JsonAuditTrailReader. Every nested test class
 * inherits OnTempFolder, so each test instance gets its own folder, which is deleted on disposal
 * once SQLite's connection pools are cleared. Library tests build records with Sample and Moved
 * and write them through Store. They often check the stored state with read-only SQL through
 * Scalar, not only through the repository.
 */
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Platform;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;
using BWICCompliance.Database.Persistence;
using BWICCompliance.Database.Serialisation;
using BWICCompliance.Database.Settings;
using Microsoft.Data.Sqlite;
using Xunit;

namespace BWICCompliance.Tests;

/// <summary>
/// The stores of the database part, on a temporary folder: the tested-systems library in SQLite
/// (schema on first open, what is saved comes back whole, only verified records are matched, data
/// packs travel, the global library is read-only), the per-project settings and material
/// selections in JSON, and the audit trail read back as Core wrote it.
/// </summary>
public class DatabaseTests
{
    /// <summary>A temporary folder per test class instance, removed afterwards.</summary>
    public abstract class OnTempFolder : IDisposable
    {
        /// <summary>
        /// A GUID in N format makes the folder unique to this instance. xUnit builds a new instance
        /// for each test, so no two tests share files.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "bwic-db-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // SQLite pools connections; the pool must let go of the files before they can be removed.
            SqliteConnection.ClearAllPools();
            // The existence check lets disposal succeed for tests that never created the folder,
            // such as the one that only reads defaults.
            if (Directory.Exists(Root)) Directory.Delete(Root, recursive: true);
        }
    }

    /// <summary>The tested-systems library.</summary>
    public class Library : OnTempFolder
    {
        /// <summary>
        /// Fixed instant given to the Clock fake and used for approvals and export stamps, so every
        /// time written during a test is known in advance.
        /// </summary>
        private static readonly DateTimeOffset Now = new(2026, 3, 1, 12, 0, 0, TimeSpan.Zero);

        /// <summary>
        /// Each named library gets its own subfolder under Root, which lets the data-pack test keep
        /// a source and a target library apart.
        /// </summary>
        private string Folder(string name = "library") => Path.Combine(Root, name);

        /// <summary>
        /// Opens the two-scope library with its global and company files in the named folder. The
        /// seed flag decides whether demo systems are added, and most tests pass false to start
        /// from empty stores.
        /// </summary>
        private ITestedSystemRepository Open(string name = "library", bool seed = true) =>
            TestedSystemLibrary.Open(
                new Dictionary<LibraryScope, string>
                {
                    [LibraryScope.Global] = Path.Combine(Folder(name), "global.db"),
                    [LibraryScope.Company] = Path.Combine(Folder(name), "company.db"),
                },
                new User(), new Clock(Now), new Logger(), seed);

        /// <summary>
        /// Builds a query limited to the given scope chain, with demo data included so the seeded
        /// demo systems can be listed.
        /// </summary>
        private static LibraryQuery Scopes(params LibraryScope[] chain) =>
            new() { ScopeChain = chain, IncludeDemoData = true };

        [Fact]
        public async Task The_first_open_creates_both_files_with_the_schema_and_seeds_only_the_global_library()
        {
            // The using block disposes the repository before the files are inspected with separate
            // connections below.
            using (var library = Open())
            {
                Assert.True(File.Exists(Path.Combine(Folder(), "global.db")));
                Assert.True(File.Exists(Path.Combine(Folder(), "company.db")));

                var global = await library.GetAllAsync(Scopes(LibraryScope.Global));
                // Assert.Equal on sequences compares order, so the seeded ids must come back in
                // the order DemoLibrary.BuildSystems produces them.
                Assert.Equal(DemoLibrary.BuildSystems().Select(s => s.Id), global.Select(s => s.Id));
                Assert.All(global, s => Assert.True(s.IsDemoData && s.LifecycleState == LifecycleState.Draft));
                Assert.Empty(await library.GetAllAsync(Scopes(LibraryScope.Company)));
                // The seeded systems are all drafts, so nothing is matchable even though the
                // global file has content.
                Assert.Empty(await library.GetMatchableAsync(new LibraryQuery()));
            }

            // Both files are checked because each must carry the full schema, not only the seeded
            // one.
            foreach (var file in new[] { "global.db", "company.db" })
            {
                // ExecuteScalar returns an integer column as a boxed long, so the expected version
                // is cast to long to compare equal.
                Assert.Equal((long)LibrarySchema.CurrentVersion, Scalar(file, "SELECT Version FROM SchemaVersion"));
                // Counts how many of the 13 named tables exist. A missing or renamed table lowers
                // the count, while extra tables are ignored by the IN filter.
                Assert.Equal(13L, Scalar(file,
                    "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name IN ('Manufacturer','Product'," +
                    "'EvidenceDocument','TestedSystem','HostSpec','ServiceSpec','InsulationSpecRule','OpeningSpec'," +
                    "'InstallationRequirement','TestedSystemEvidence','TestedSystemProduct','VerificationRecord','LibraryState')"));
            }

            // Seeding happens once: a second open finds the flag and adds nothing.
            using (var again = Open())
            {
                // Four matches the demo systems seeded by the first open.
                Assert.Equal(4, (await again.GetAllAsync(Scopes(LibraryScope.Global))).Count);
            }
            // Read straight from the file after disposal, so the count reflects what is stored,
            // not what the repository reports.
            Assert.Equal(4L, Scalar("global.db", "SELECT COUNT(*) FROM TestedSystem"));
        }

        [Fact]
        public async Task A_company_system_is_read_back_whole_with_its_evidence()
        {
            // Sample fills every part of the record, so this round trip touches every child table.
            var saved = Sample("TS-1");
            // The record is written through one repository and read through a new one, so the
            // result must come from the file.
            using (var library = Open(seed: false))
            {
                await Store(library, saved);
            }

            using var reopened = Open(seed: false);
            var read = await reopened.GetByIdAsync("TS-1");

            Assert.NotNull(read);
            // Equal content hashes check the whole record at once. The asserts that follow pin
            // fields that are easy to lose: nullable dates, page numbers, an unknown enum value
            // and a single bound.
            Assert.Equal(TestedSystemHash.Compute(saved), TestedSystemHash.Compute(read!));
            // Scope comes back as company because Sample saves the draft with company scope.
            Assert.Equal(LibraryScope.Company, read!.Scope);
            var document = Assert.Single(read.Evidence);
            Assert.Equal("Test report 123", document.DocumentName);
            Assert.Equal("sha256:feed", document.Checksum);
            Assert.Equal(7, document.PageNumber);
            Assert.Equal(new DateTimeOffset(2024, 5, 1, 0, 0, 0, TimeSpan.Zero), document.IssueDate);
            // 150 is the minimum Sample gives in the opening spec, so a lower bound survived the
            // round trip.
            Assert.Equal(150, read.OpeningSpec.DistanceToSlabMillimetres.Minimum);
            Assert.Equal(InsulationKind.Unknown, read.ServiceSpecs[0].Insulation[0].Kind);
            // Sorted before comparing, so the stored order of the product links does not matter.
            Assert.Equal(new[] { "P1", "P2" }, read.ProductIds.OrderBy(p => p));
        }

        [Fact]
        public async Task Only_a_verified_approved_system_comes_back_for_matching()
        {
            using var library = Open(seed: false);
            // All three systems start as company drafts; two are then moved.
            await Store(library, Sample("TS-DRAFT"), Sample("TS-REVIEW"), Sample("TS-VERIFIED"));

            // Moved rebuilds the record from a fresh Sample with the same content, so the
            // repository sees only a change of state.
            await library.ApplyTransitionAsync(Moved(Sample("TS-REVIEW"), LifecycleState.PendingReview));
            // With approve set, Moved attaches an approved verification record carrying the hash
            // of the record's content.
            await library.ApplyTransitionAsync(Moved(Sample("TS-VERIFIED"), LifecycleState.Verified, approve: true));

            var matchable = await library.GetMatchableAsync(new LibraryQuery());
            // Pending review is not enough: only the verified and approved record is matchable.
            Assert.Equal("TS-VERIFIED", Assert.Single(matchable).Id);
            // The plain listing still returns all three states, so the filtering belongs to
            // matching alone.
            Assert.Equal(3, (await library.GetAllAsync(new LibraryQuery())).Count);
            // The version reports one system, matching the matchable count rather than the three
            // stored.
            Assert.Equal(1, (await library.GetVersionAsync(new LibraryQuery())).SystemCount);

            // A transition that changes the content is an edit, not a decision, and is refused.
            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                library.ApplyTransitionAsync(Moved(Sample("TS-DRAFT", title: "Edited"), LifecycleState.PendingReview)));
        }

        [Fact]
        public async Task A_data_pack_exported_and_imported_arrives_as_a_company_draft_with_the_same_content()
        {
            // A data pack carries no file checksum, so the record exported has none.
            var original = Sample("TS-PACK", checksum: null);
            // Declared outside the block so the pack text outlives the source repository.
            string json;
            // Source and target sit in separate folders, so the target can only learn about the
            // system through the pack.
            using (var source = Open("source", seed: false))
            {
                await Store(source, original);
                // The system is verified before export, so the test shows that the import does not
                // carry the verification across.
                await source.ApplyTransitionAsync(Moved(original, LifecycleState.Verified, approve: true));
                var stored = (await source.GetByIdAsync("TS-PACK"))!;
                // Manufacturer and product names travel in the pack alongside the system.
                var names = new LibraryNames(await source.GetManufacturersAsync(), await source.GetProductsAsync());
                json = new JsonLibraryDataPackWriter().Write(stored, names, "A. Exporter", Now);
            }

            // Parsed outside both repositories; the pack is the only link between them.
            var pack = new JsonLibraryDataPackReader().Read(json, "export.json");
            using (var target = Open("target", seed: false))
            {
                // Manufacturers and products are saved before the systems, so the records a system
                // refers to exist when its draft is saved.
                foreach (var manufacturer in pack.Manufacturers) await target.SaveManufacturerAsync(manufacturer, LibraryScope.Company);
                foreach (var product in pack.Products) await target.SaveProductAsync(product, LibraryScope.Company);
                // Each imported system goes in through the ordinary company-draft path.
                foreach (var system in pack.Systems) await target.SaveDraftAsync(system);

                var imported = (await target.GetByIdAsync("TS-PACK"))!;
                Assert.Equal(LifecycleState.Draft, imported.LifecycleState);
                Assert.Null(imported.Verification);
                Assert.Equal(LibraryScope.Company, imported.Scope);
                // The import's hash equals the hash of the original, which was never verified. The
                // content therefore survived while the lifecycle, verification and scope were
                // reset.
                Assert.Equal(TestedSystemHash.Compute(original), TestedSystemHash.Compute(imported));
                Assert.Equal("Acme Firestop", Assert.Single(await target.GetManufacturersAsync()).Name);
                // A draft is not matchable, so imported content cannot be matched on arrival.
                Assert.Empty(await target.GetMatchableAsync(new LibraryQuery()));
            }
        }

        [Fact]
        public async Task The_global_library_refuses_every_write()
        {
            // Opened with seeding, so the global file holds the demo systems this test tries to
            // change.
            using var library = Open();
            var demo = (await library.GetByIdAsync("TS-DEMO-0001"))!;

            // Each kind of write is tried against the global scope: a new draft, a manufacturer,
            // and a lifecycle move of an existing demo system.
            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                library.SaveDraftAsync(Sample("TS-G", scope: LibraryScope.Global)));
            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                library.SaveManufacturerAsync(new Manufacturer("MFR-G", "Global Co", null, null, false), LibraryScope.Global));
            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                library.ApplyTransitionAsync(Moved(demo, LifecycleState.PendingReview)));

            // The stored state is checked as well, so a write that threw only after changing data
            // would still fail the test.
            Assert.Null(await library.GetByIdAsync("TS-G"));
            Assert.Equal(0L, Scalar("global.db", "SELECT COUNT(*) FROM Manufacturer WHERE Id = 'MFR-G'"));
            // The lifecycle column stores the state as its name in text.
            Assert.Equal("Draft", Scalar("global.db", "SELECT LifecycleState FROM TestedSystem WHERE Id = 'TS-DEMO-0001'"));
        }

        /// <summary>
        /// Saves the manufacturer and both products every Sample refers to (MFR-1, P1 and P2)
        /// before the drafts, then saves the drafts in the order given.
        /// </summary>
        private static async Task Store(ITestedSystemRepository library, params TestedSystem[] systems)
        {
            await library.SaveManufacturerAsync(new Manufacturer("MFR-1", "Acme Firestop", "GB", null, false), LibraryScope.Company);
            await library.SaveProductAsync(new Product("P1", "MFR-1", "Collar", "C-1", "Collar", null, false), LibraryScope.Company);
            await library.SaveProductAsync(new Product("P2", "MFR-1", "Sealant", "S-1", "Sealant", null, false), LibraryScope.Company);
            foreach (var system in systems) await library.SaveDraftAsync(system);
        }

        /// <summary>A company draft that fills every part of the record.</summary>
        private static TestedSystem Sample(string id, string title = "Collar on PVC pipe",
            LibraryScope scope = LibraryScope.Company, string? checksum = "sha256:feed") =>
            new(id, "MFR-1", title, EvidenceBasis.Tested, LifecycleState.Draft, 1, "REF-" + id, "EI 60-C/U",
                DataProvenance.Manual, null, new[] { "P1", "P2" },
                new[] { new HostSpec(id + "-H1", HostKind.Wall, HostMaterialFamily.Masonry, RigidityClass.Rigid,
                    BoundedSpec.Create(100, 200), "EI 60", "Blockwork", "dense block") },
                new[] { new ServiceSpec(id + "-S1", ServiceType.Pipe, ServiceMaterial.Pvc, ServiceFormFactor.Circular,
                    BoundedSpec.Create(32, 110), BoundedSpec.Unbounded, BoundedSpec.Unbounded, BoundedSpec.Create(1.8, null),
                    2, new[] { new InsulationSpecRule(id + "-S1-I1", InsulationRequirement.Permitted, InsulationKind.Unknown,
                        BoundedSpec.Create(null, 25), InsulationContinuity.Unknown, "lagging", "mineral wool") },
                    "PVC-U", "soil pipe", BoundedSpec.Create(50, null)) },
                new OpeningSpec(OpeningShape.Circular, BoundedSpec.Unbounded, BoundedSpec.Unbounded,
                    BoundedSpec.Create(50, 200), BoundedSpec.Create(10, 40), 0.6, "cored",
                    BoundedSpec.Create(5, null), BoundedSpec.Create(100, null), BoundedSpec.Create(null, 300),
                    BoundedSpec.Create(200, null), BoundedSpec.Create(150, 400)),
                new[] { new InstallationRequirement(id + "-R1", InstallationRequirementCategory.Fixing, "Fix with two screws.", true) },
                new[] { new EvidenceDocument(id + "-E1", "Test report 123", EvidenceDocumentType.TestReport, "TR-123", "B",
                    new DateTimeOffset(2024, 5, 1, 0, 0, 0, TimeSpan.Zero), "Lab", "https://example.org/tr-123",
                    checksum, 7, "DWG-4", null, "page 7", false) },
                null, scope, new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero), null, false, "notes");

        /// <summary>The same record in <paramref name="state"/>, approved against its content when asked.</summary>
        private static TestedSystem Moved(TestedSystem s, LifecycleState state, bool approve = false) =>
            new(s.Id, s.ManufacturerId, s.Title, s.EvidenceBasis, state, s.Revision, s.SystemReference, s.Classification,
                s.DataProvenance, approve ? "Reviewer" : null, s.ProductIds, s.HostSpecs, s.ServiceSpecs, s.OpeningSpec,
                s.InstallationRequirements, s.Evidence,
                approve ? new VerificationRecord("V-" + s.Id, "reviewer", VerificationDecision.Approved, Now,
                    TestedSystemHash.Compute(s), null) : null,
                s.Scope, s.ValidFrom, s.ValidTo, s.IsMasterLock, s.Notes);

        /// <summary>
        /// Opens its own connection to a file in the default library folder and returns the first
        /// column of the first row. Other library folders cannot be queried this way.
        /// </summary>
        private object? Scalar(string file, string sql)
        {
            // Mode=ReadOnly keeps the check from creating a missing file or writing to an existing
            // one.
            using var connection = new SqliteConnection("Data Source=" + Path.Combine(Folder(), file) + ";Mode=ReadOnly");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            return command.ExecuteScalar();
        }
    }

    /// <summary>The per-project settings files.</summary>
    public class ProjectSettings : OnTempFolder
    {
        /// <summary>
        /// Project path used only as the key the store derives a settings folder from.
        /// </summary>
        private const string Project = "C:/Projects/Hospital.rvt";

        /// <summary>
        /// A new store for each call, so any read after a save must go through the files.
        /// </summary>
        private JsonProjectSettingsStore Store() => new(Root, new Logger());

        /// <summary>
        /// Path of one named file inside the project's settings folder, used to plant damaged
        /// files.
        /// </summary>
        private string FileOf(string name) => Path.Combine(Store().DescribeFolder(Project), name);

        [Fact]
        public void A_project_with_nothing_saved_reads_the_defaults()
        {
            var store = Store();

            // Nothing has been saved, so HasSettings is false.
            Assert.False(store.HasSettings(Project));
            // Settings are compared through their serialised JSON, which checks every public
            // property in one assertion.
            Assert.Equal(Json(BwicDetectionSettings.CreateDefault()), Json(store.LoadDetectionSettings(Project)));
            Assert.Equal(Json(AssessmentSettings.CreateDefault()), Json(store.LoadAssessmentSettings(Project)));
            Assert.Empty(store.LoadPackageMappings(Project).Assignments);
            // Reading the defaults must not create the project's settings folder.
            Assert.False(Directory.Exists(store.DescribeFolder(Project)));
        }

        [Fact]
        public void A_damaged_scope_or_package_file_reads_the_defaults_and_a_damaged_detection_file_is_refused()
        {
            // The folder must exist before the damaged files can be written into it.
            Directory.CreateDirectory(Store().DescribeFolder(Project));
            // Each of the three files is cut off mid-document so it cannot parse.
            File.WriteAllText(FileOf("scan-scope.json"), "{ not json");
            File.WriteAllText(FileOf("package-mapping.json"), "[1, 2");
            File.WriteAllText(FileOf("detection-settings.json"), "{ \"rules\": ");

            var store = Store();
            // A damaged scan-scope file reads as not configured.
            Assert.False(store.LoadScanScope(Project).IsConfigured);
            Assert.Empty(store.LoadPackageMappings(Project).Assignments);
            // Detection settings decide which openings exist: a damaged file is reported, never replaced.
            Assert.Throws<InvalidOperationException>(() => store.LoadDetectionSettings(Project));
        }

        [Fact]
        public void What_was_saved_is_what_is_read()
        {
            var detection = BwicDetectionSettings.CreateDefault();
            // Values that differ from the defaults, so a load that fell back to defaults would be
            // caught.
            detection.SlotAspectRatio = 4.5;
            detection.ExcludeNamePatterns = new List<string> { "Void*" };
            var assessment = AssessmentSettings.CreateDefault();
            assessment.AcceptLowerConfidence = true;
            assessment.AcceptedConfidence = ParseConfidence.Medium;
            assessment.MinimumEvidenceBasis = EvidenceBasis.Certified;
            var packages = PackageMappingSettings.CreateDefault();
            packages.Assign("uid-1", "Mechanical", "BWIC Opening", "600x300");

            // Each save uses its own store, as does the read, so only the files carry the values
            // between them.
            Store().SaveDetectionSettings(Project, detection);
            Store().SaveAssessmentSettings(Project, assessment);
            Store().SavePackageMappings(Project, packages);

            var store = Store();
            Assert.True(store.HasSettings(Project));
            Assert.Equal(Json(detection), Json(store.LoadDetectionSettings(Project)));
            Assert.Equal(Json(assessment), Json(store.LoadAssessmentSettings(Project)));
            // The mapping is checked by looking up the package for the assigned uid.
            Assert.Equal("Mechanical", store.LoadPackageMappings(Project).PackageFor("uid-1"));
        }

        /// <summary>
        /// System.Text.Json with default options serialises public properties, giving a content
        /// comparison of two settings objects.
        /// </summary>
        private static string Json<T>(T value) => System.Text.Json.JsonSerializer.Serialize(value);
    }

    /// <summary>The material selection file Map Materials saves and loads.</summary>
    public class MaterialSelection : OnTempFolder
    {
        [Fact]
        public void A_saved_selection_reads_back_and_an_unusable_file_reads_as_nothing()
        {
            // The store is given a file path inside Root, so the folder is created first.
            Directory.CreateDirectory(Root);
            var path = Path.Combine(Root, "materials.json");
            var store = new JsonMaterialSelectionStore(new Logger());
            // Three entries cover a host construction, a service material, and a material marked
            // as not the service material.
            var selection = new MaterialSelectionFile
            {
                Entries =
                {
                    new MaterialSelectionEntry { MaterialName = "Concrete C30", Side = MaterialSide.Host, Construction = HostMaterialFamily.Concrete },
                    new MaterialSelectionEntry { MaterialName = "PVC-U", Side = MaterialSide.Service, Material = ServiceMaterial.Pvc },
                    new MaterialSelectionEntry { MaterialName = "Paint", Side = MaterialSide.Service, NotTheServiceMaterial = true },
                },
            };

            store.Write(path, selection);
            var read = store.Read(path);

            Assert.NotNull(read);
            // Entries are projected to tuples, so the five fields of each entry are compared by
            // value and in order.
            Assert.Equal(
                selection.Entries.Select(e => (e.MaterialName, e.Side, e.Construction, e.Material, e.NotTheServiceMaterial)),
                read!.Entries.Select(e => (e.MaterialName, e.Side, e.Construction, e.Material, e.NotTheServiceMaterial)));

            // A missing file reads as null rather than throwing.
            Assert.Null(store.Read(Path.Combine(Root, "missing.json")));
            // The saved file is overwritten with truncated JSON, which also reads as null.
            File.WriteAllText(path, "{ \"entries\": [ ");
            Assert.Null(store.Read(path));
        }
    }

    /// <summary>The audit trail as the history reads it.</summary>
    public class AuditTrail : OnTempFolder
    {
        [Fact]
        public void A_record_written_by_the_store_is_read_back_with_its_openings_and_checks()
        {
            // The store is given the project file path and a user-data folder; only the project
            // folder is created here, before Save.
            var store = new FileAuditTrailStore(Path.Combine(Root, "Project", "Hospital.rvt"), Path.Combine(Root, "UserData"));
            Directory.CreateDirectory(Path.Combine(Root, "Project"));
            // One opening with one check and one evidence entry, so Assert.Single can pull each
            // one back.
            var opening = new RecordedOpening(
                "uid-0", "Compliant", "Matches Tested System", "Within the tested scope.", "InScope", "FS-100",
                "Circular 150 mm in a 200 mm blockwork wall", "12340",
                new[] { new RecordedCheck("annularGap", "Annular gap", "Pass", "20 mm", "10–40 mm", "inside the range") },
                new[] { "Test report TR-1" }, "Acme", "Level 1", "Blockwork wall", "EI 60", "Pipe [id 55]", "uid-0", "Hospital");
            // Save returns the location, and its FilePath is what the reader is given.
            var location = store.Save(new ComplianceAssessment(
                "A-7", new DateTimeOffset(2026, 3, 1, 12, 0, 0, TimeSpan.Zero), "A. Reviewer", "project-key", "Hospital",
                null, "2025", new VersionStamp("1.2.3", "bwic-default", "1.0", "sha256:abc", "42", "sha256:def"),
                new[] { opening }, "Lower confidence accepted.", null, "A record of what the check concluded."));

            // The record is read back through JsonAuditTrailReader, not through the store that
            // wrote it.
            var read = new JsonAuditTrailReader().Read(location.FilePath);

            Assert.Equal("A-7", read.AssessmentId);
            Assert.Equal(new DateTimeOffset(2026, 3, 1, 12, 0, 0, TimeSpan.Zero), read.RecordedUtc);
            Assert.Equal("A. Reviewer", read.User);
            Assert.Equal("Hospital", read.ProjectTitle);
            Assert.Equal("bwic-default@1.0", read.Ruleset);
            Assert.Equal("sha256:abc", read.RulesetHash);
            // The library count and hash are read from the last two VersionStamp values.
            Assert.Equal("42", read.LibrarySystems);
            Assert.Equal("sha256:def", read.LibraryHash);
            Assert.Equal("1.2.3", read.Plugin);
            Assert.Equal("A record of what the check concluded.", read.Note);
            Assert.Equal("Lower confidence accepted.", read.Accepted);
            // The reader reports the path it read from.
            Assert.Equal(location.FilePath, read.FilePath);

            var back = Assert.Single(read.Openings);
            // Tuples compare several fields in one assertion; fields not listed are not checked
            // here.
            Assert.Equal(("uid-0", "Compliant", "Matches Tested System", "InScope", "FS-100", "12340"),
                (back.OpeningId, back.Status, back.StatusText, back.ReasonCode, back.MatchedSystemReference, back.ElementId));
            Assert.Equal(("Acme", "Level 1", "Blockwork wall", "EI 60", "Pipe [id 55]", "Hospital"),
                (back.Manufacturer, back.Level, back.Host, back.FireRating, back.Services, back.SourceDocument));
            Assert.Equal(new[] { "Test report TR-1" }, back.Evidence);
            var check = Assert.Single(back.Checks);
            Assert.Equal(("annularGap", "Annular gap", "Pass", "20 mm", "10–40 mm", "inside the range"),
                (check.Criterion, check.Label, check.Verdict, check.Model, check.Documented, check.Why));
        }
    }

    /// <summary>
    /// Fixed identity handed to the library when it is opened.
    /// </summary>
    private sealed class User : IUserContext
    {
        public string Identity => "tester@example.org";

        public string DisplayName => "Tester";
    }

    /// <summary>
    /// Returns the instant it was built with on every read.
    /// </summary>
    private sealed class Clock : IClock
    {
        public Clock(DateTimeOffset now) => UtcNow = now;

        public DateTimeOffset UtcNow { get; }
    }

    /// <summary>
    /// Discards every message; ForScope returns the same instance, so scoped loggers discard too.
    /// </summary>
    private sealed class Logger : IAppLogger
    {
        public void Debug(string message) { }

        public void Info(string message) { }

        public void Warn(string message) { }

        public void Error(string message, Exception? exception = null) { }

        public IAppLogger ForScope(string scope) => this;
    }
}
