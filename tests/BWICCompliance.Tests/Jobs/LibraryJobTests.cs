/*
 * Drives the tested details library view model through the add-in harness, as its window would:
 * the first test adds two systems by the editor, moves one through review to verified, checks that
 * only that one is matchable and used by a scan, then exports the list and the record and imports
 * the record back. The second test seeds a verified record and saves a revision and a duplicate
 * beside it. OpenLibraryAsync builds the view model with the Authoring and Dialogs classes in
 * place of the editor window and file dialogs. A test sets Authoring.Fill and the Dialogs paths
 * before pressing an action with Run, because the action reads them while it runs.
 */
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Platform;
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
/// Tested Details Library, behind the licence and the "testedDetails" feature: the view model as LibraryWindowHost
/// builds it from the add-in's provider, on the SQLite libraries under the user data folder.
/// </summary>
[Collection(AddinCollection.Name)]
public class LibraryJobTests
{
    /// <summary>
    /// Receives the rows and status messages that Write and the tests print; they show only in the
    /// test output.
    /// </summary>
    private readonly ITestOutputHelper _output;

    public LibraryJobTests(ITestOutputHelper output) => _output = output;

    [Fact]
    public async Task AddedSystemsAreListedAndOnlyTheApprovedOneIsMatchable()
    {
        // Disposed at the end of the test, so the user data folder and its libraries live only as
        // long as this test.
        using var addin = new AddinHarness();
        // The button's gate stays shut here: everything below runs behind it.
        Assert.False(addin.Get<IEntitlementService>().MayUseFeature("testedDetails").IsAllowed);

        var repository = addin.Get<ITestedSystemRepository>();
        var (library, authoring, dialogs) = await OpenLibraryAsync(addin);
        // The count before any system is added; the add step below expects exactly this count plus
        // two.
        int demo = library.Rows.Count;
        _output.WriteLine($"Opened: {library.ViewSummary} ({demo} rows, all demo: {library.Rows.All(r => r.IsDemoData)})");

        // Two systems through the editor: one complete, one without any evidence document.
        authoring.Fill = form =>
        {
            form.ManufacturerName = "Acme Seals";
            form.NewProductName = "Pipe collar PC-110";
            form.DetailTitle = "Collar for plastic pipes in concrete floors";
            form.SystemReference = "ACME-PC-110";
            form.HostKind = HostKind.Floor;
            form.HostMaterial = HostMaterialFamily.Concrete;
            form.MinimumThickness = "150";
            form.MaximumThickness = "300";
            form.FireRating = "EI 120";
            var service = form.Services[0];
            service.ServiceType = ServiceType.Pipe;
            service.Material = ServiceMaterial.UPvc;
            service.FormFactor = ServiceFormFactor.Circular;
            service.MinimumSize = "32";
            service.MaximumSize = "160";
            form.DocumentName = "Fire resistance test report PC-110";
            form.DocumentReference = "TR-2024-110";
            form.IssuingBody = "Test House";
        };
        // Pressing Add calls AddAsync, which opens an editor, applies Fill and saves. This first
        // form is complete: a host, a service and an evidence document.
        Run(library, LibraryAction.Add);
        // The second form sets no service and no evidence document, which is why its submission is
        // refused further down.
        authoring.Fill = form =>
        {
            form.ManufacturerName = "Acme Seals";
            form.DetailTitle = "Wrap for copper pipes in blockwork walls";
            form.SystemReference = "ACME-WR-54";
            form.HostKind = HostKind.Wall;
            form.FireRating = "EI 60";
        };
        Run(library, LibraryAction.Add);
        // Saved grows only after a save passes its assertion, so two here means both editors
        // saved.
        Assert.Equal(2, authoring.Saved);
        Assert.True(File.Exists(Path.Combine(addin.UserDataDirectory, "library", "company.db")));
        Assert.Equal(demo + 2, library.Rows.Count);

        // Filter to the company library, sorted by reference descending.
        library.ScopeFilter = LibraryScope.Company;
        library.SortBy = LibrarySort.SystemReference;
        library.SortDescending = true;
        // Descending by reference: "ACME-WR-54" sorts after "ACME-PC-110" because 'W' follows 'P',
        // so it comes first.
        Assert.Equal(new[] { "ACME-WR-54", "ACME-PC-110" }, library.Rows.Select(r => r.SystemReference));
        Write("Company library", library);

        // The incomplete draft is refused review with the validator's reason, and stays a draft.
        Select(library, "ACME-WR-54");
        // Kept from before the press so that its availability and refusal text can be read after
        // Run.
        var submit = library.Actions.Single(a => a.Action == LibraryAction.SubmitForReview);
        Run(library, LibraryAction.SubmitForReview);
        Assert.False(submit.IsAvailable);
        Assert.Contains("cites no evidence document", submit.Refusal);
        _output.WriteLine("Submit ACME-WR-54: " + submit.Tooltip);
        Assert.Equal(LifecycleState.Draft, Select(library, "ACME-WR-54").System.LifecycleState);

        // The complete one is submitted, then approved.
        Select(library, "ACME-PC-110");
        // Submit comes before Approve: the record goes Draft, then PendingReview, then Verified,
        // and the assertions check each step.
        Run(library, LibraryAction.SubmitForReview);
        Assert.Equal(LifecycleState.PendingReview, Select(library, "ACME-PC-110").System.LifecycleState);
        Run(library, LibraryAction.Approve);
        _output.WriteLine("Approve ACME-PC-110: " + library.StatusMessage);
        Assert.Equal(LifecycleState.Verified, Select(library, "ACME-PC-110").System.LifecycleState);
        Write("After approval", library);

        // Narrows the list to records that can be matched; the repository query below must give
        // the same single reference.
        library.MatchableOnly = true;
        Assert.Equal(new[] { "ACME-PC-110" }, library.Rows.Select(r => r.SystemReference));
        // An empty query, so the result is filtered only by whatever GetMatchableAsync itself
        // applies.
        IReadOnlyList<TestedSystem> matchable = await repository.GetMatchableAsync(new LibraryQuery());
        _output.WriteLine("Matchable query: " + string.Join(", ", matchable.Select(s => s.Id + " " + s.LifecycleState)));
        Assert.Equal(new[] { "ACME-PC-110" }, matchable.Select(s => s.SystemReference));

        // The next scan assesses against it: the uPVC soil stack through the concrete slab (BW-05) fails no check of it,
        // and is left for review only because an editor-authored record states no opening shape.
        addin.Open(AddinHarness.Model("small.json"));
        using (addin.Inline())
        {
            // Scans the active document, then assesses it against the library, which now holds one
            // verified record.
            var scan = await addin.Get<ModelScanService>().ScanAsync(addin.Get<IRevitSession>().ActiveDocumentGuid!, new CollectingProgressReporter());
            var check = ComplianceCheckRunner.Run(addin.Services, scan, addin.Logger);
            _output.WriteLine(check.Message);
            foreach (var assessed in check.Run!.Assessed)
            {
                _output.WriteLine($"  {assessed.Configuration.Opening.OpeningMark}: {assessed.Result.Status} against {assessed.ReportedSystem?.SystemReference ?? "none"}: {assessed.Result.Reason}");
            }
            // BW-05 must be reported against the approved record, held for review, and failed by
            // none of the checks.
            var slab = check.Run.Assessed.Single(a => a.Configuration.Opening.OpeningMark == "BW-05");
            Assert.Equal("ACME-PC-110", slab.ReportedSystem?.SystemReference);
            Assert.Equal(ComplianceStatus.ReviewRequired, slab.Result.Status);
            Assert.DoesNotContain(slab.Result.Checks, c => c.Verdict == CheckVerdict.Fail);
        }

        // The CSV export writes what the list shows.
        library.MatchableOnly = false;
        // PickSaveFileAsync returns this path, so Export writes here.
        dialogs.SavePath = Path.Combine(addin.Root, "library.csv");
        Run(library, LibraryAction.Export);
        string[] csv = File.ReadAllLines(dialogs.SavePath);
        _output.WriteLine(string.Join("\n", csv));
        // Worked count: in the company scope with MatchableOnly off there are two rows, so the
        // file has two data lines once the '#' lines and the single header are removed.
        Assert.Equal(library.Rows.Count, csv.Length - csv.Count(l => l.StartsWith('#')) - 1);
        // ACME-WR-54 is first in the descending list, and the test expects it on the
        // second-to-last line.
        Assert.StartsWith("\"Acme Seals\",\"ACME-WR-54\"", csv[^2]);

        // The verified record exported as a data pack comes back, imported, as a new draft.
        Select(library, "ACME-PC-110");
        dialogs.SavePath = Path.Combine(addin.Root, "pc-110.json");
        // Writes the selected verified record to pc-110.json; OpenPath is then set to the same
        // file so that Import reads it back.
        Run(library, LibraryAction.ExportRecord);
        dialogs.OpenPath = dialogs.SavePath;
        Run(library, LibraryAction.Import);
        _output.WriteLine("Import: " + library.StatusMessage);
        // Three rows: ACME-WR-54, the verified ACME-PC-110 and the imported draft of it.
        Assert.Equal(3, library.Rows.Count);
        Assert.Equal(
            new[] { LifecycleState.Draft, LifecycleState.Verified },
            library.Rows.Where(r => r.SystemReference == "ACME-PC-110").Select(r => r.System.LifecycleState).OrderBy(s => s));
        // The same pack again, as an updated pack with the same entries: a second draft beside the first.
        Run(library, LibraryAction.Import);
        _output.WriteLine("Import again: " + library.StatusMessage);
        // Importing again adds a further draft rather than replacing the first one, so the
        // reference now has two drafts and one verified record.
        Assert.Equal(2, library.Rows.Count(r => r.SystemReference == "ACME-PC-110" && r.System.LifecycleState == LifecycleState.Draft));
        Write("After import", library);
        // Nothing in the run called ShowWarningAsync.
        Assert.Empty(dialogs.Warnings);
    }

    [Fact]
    public async Task CreateRevisionAndDuplicateOfAVerifiedRecordSaveNewDraftsBesideIt()
    {
        using var addin = new AddinHarness();
        // A verified record with reference WR-54 and evidence TR-054, as the assertions below read
        // it.
        TestedSystem verified = addin.SeedCopperPipeWrap();
        var (library, authoring, _) = await OpenLibraryAsync(addin);

        // The editor opens on a copy; Save Draft with a newer report.
        authoring.Fill = form => form.DocumentReference = "TR-054-B";
        Select(library, "WR-54");
        Run(library, LibraryAction.CreateRevision);
        _output.WriteLine("Create Revision: " + library.StatusMessage);
        var drafts = library.Rows.Where(r => r.SystemReference == "WR-54").Select(r => r.System).ToList();
        Assert.Equal(new[] { LifecycleState.Draft, LifecycleState.Verified }, drafts.Select(s => s.LifecycleState).OrderBy(s => s));
        TestedSystem revision = drafts.Single(s => s.LifecycleState == LifecycleState.Draft);
        // The revision points back to the verified record it supersedes, and its hosts, services
        // and insulation counts match the original.
        Assert.Equal(verified.Id, revision.SupersedesId);
        Assert.Equal(verified.HostSpecs.Select(h => (h.HostKind, h.MaterialFamily, h.RequiredFireRatingText)),
            revision.HostSpecs.Select(h => (h.HostKind, h.MaterialFamily, h.RequiredFireRatingText)));
        Assert.Equal(verified.ServiceSpecs.Select(s => (s.ServiceType, s.Material, s.Insulation.Count)),
            revision.ServiceSpecs.Select(s => (s.ServiceType, s.Material, s.Insulation.Count)));
        // The original keeps TR-054; only the new draft carries TR-054-B.
        Assert.Equal(("TR-054", "TR-054-B"), (drafts.Single(s => s.Id == verified.Id).Evidence[0].DocumentReference, revision.Evidence[0].DocumentReference));

        // Select takes the first WR-54 row in the current order, which may be either of the two;
        // Duplicate saves a third row from that one.
        Select(library, "WR-54");
        Run(library, LibraryAction.Duplicate);
        Assert.Equal(3, library.Rows.Count(r => r.SystemReference == "WR-54"));
        // Fill still sets the document reference, so the duplicate saves as well, making two saves
        // in all.
        Assert.Equal(2, authoring.Saved);
    }

    /// <summary>As LibraryWindowHost.Show: the repository opens library\global.db and company.db.</summary>
    private static async Task<(TestedDetailsLibraryViewModel, Authoring, Dialogs)> OpenLibraryAsync(AddinHarness addin)
    {
        var repository = addin.Get<ITestedSystemRepository>();
        var dialogs = new Dialogs(addin.Root);
        var authoring = new Authoring(repository, addin.Get<IUserContext>(), dialogs, addin.Get<IClock>(), addin.Get<IAppLogger>());
        var library = new TestedDetailsLibraryViewModel(
            repository, addin.Get<IUserContext>(), dialogs, addin.Get<IClock>(), addin.Get<IAppLogger>(),
            authoringLauncher: authoring,
            mappingsLauncher: new NoMappings(),
            libraryPackReader: addin.Get<ILibraryDataPackReader>(),
            libraryPackWriter: addin.Get<ILibraryDataPackWriter>());
        // Must finish before Rows is read; until the load completes, the list is not filled.
        await library.LoadAsync();
        return (library, authoring, dialogs);
    }

    /// <summary>
    /// Picks the first row with the reference in the list's present order, and returns it so the
    /// caller can read its System.
    /// </summary>
    private static LibraryRow Select(TestedDetailsLibraryViewModel library, string reference)
    {
        library.SelectedRow = library.Rows.First(r => r.SystemReference == reference);
        return library.SelectedRow;
    }

    /// <summary>Presses the action's button, as the bar does.</summary>
    private static void Run(TestedDetailsLibraryViewModel library, LibraryAction action)
        => library.Actions.Single(a => a.Action == action).Command.Execute(null);

    /// <summary>
    /// Prints the heading, the view summary and one line per row, so a run's output shows the list
    /// as it stood.
    /// </summary>
    private void Write(string heading, TestedDetailsLibraryViewModel library)
    {
        _output.WriteLine(heading + ": " + library.ViewSummary);
        foreach (LibraryRow row in library.Rows)
        {
            _output.WriteLine($"  {row.SystemReference} | {row.Manufacturer} | {row.Host} | {row.FireRating} | {row.Service} | {row.Status} | matchable: {row.IsMatchable}");
        }
    }

    /// <summary>What WpfAuthoringLauncher does, with the user's typing in place of the modal editor window.</summary>
    private sealed class Authoring : IAuthoringLauncher
    {
        private readonly ITestedSystemRepository _repository;
        private readonly IUserContext _user;
        private readonly IDialogService _dialogs;
        private readonly IClock _clock;
        private readonly IAppLogger _logger;

        public Authoring(ITestedSystemRepository repository, IUserContext user, IDialogService dialogs, IClock clock, IAppLogger logger)
            => (_repository, _user, _dialogs, _clock, _logger) = (repository, user, dialogs, clock, logger);

        /// <summary>
        /// Does nothing by default; it runs after the editor has loaded, so it overwrites the
        /// values the editor loaded.
        /// </summary>
        public Action<AddTestedDetailViewModel> Fill { get; set; } = _ => { };

        public int Saved { get; private set; }

        public Task<bool> AddAsync() => Open(AuthoringMode.Add, null);
        public Task<bool> EditAsync(TestedSystem draft) => Open(AuthoringMode.Edit, draft);
        public Task<bool> DuplicateAsync(TestedSystem source) => Open(AuthoringMode.Duplicate, source);
        public Task<bool> CreateRevisionAsync(TestedSystem source) => Open(AuthoringMode.Revise, source);

        /// <summary>
        /// Each mode builds a fresh editor on the given source, loads it, applies Fill and saves. A
        /// save that fails stops the test with the status and every problem message.
        /// </summary>
        private async Task<bool> Open(AuthoringMode mode, TestedSystem? source)
        {
            var editor = new AddTestedDetailViewModel(_repository, _user, _dialogs, _clock, _logger, mode, source);
            await editor.LoadAsync();
            Fill(editor);
            await editor.SaveCommand.ExecuteAsync(null);
            Assert.True(editor.Saved, editor.StatusMessage + " " + string.Join("; ", editor.Problems.Select(p => p.Message)));
            Saved++;
            // Always true once it gets here, because the assertion above fails the test on any
            // unsaved editor.
            return editor.Saved;
        }
    }

    /// <summary>The user's answers: confirm every question, pick the paths set.</summary>
    private sealed class Dialogs : IDialogService
    {
        /// <summary>
        /// Both paths point to an "unset" file under the root until a test sets them.
        /// </summary>
        public Dialogs(string root) => SavePath = OpenPath = Path.Combine(root, "unset");

        public string SavePath { get; set; }
        public string OpenPath { get; set; }

        public Task ShowInfoAsync(string title, string message) => Task.CompletedTask;
        /// <summary>
        /// Collects each warning as "title: message" so a test can assert that none was shown.
        /// </summary>
        public List<string> Warnings { get; } = new();

        public Task ShowWarningAsync(string title, string message)
        {
            Warnings.Add(title + ": " + message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Accepts every confirmation, so no action is held back by a question.
        /// </summary>
        public Task<bool> ConfirmAsync(string title, string message, string acceptText, string cancelText) => Task.FromResult(true);
        public Task<string?> PickSaveFileAsync(string title, string filter, string defaultFileName) => Task.FromResult<string?>(SavePath);
        public Task<string?> PickOpenFileAsync(string title, string filter) => Task.FromResult<string?>(OpenPath);
    }

    private sealed class NoMappings : IMaterialMappingLauncher
    {
        /// <summary>
        /// Maps nothing and reports zero materials mapped.
        /// </summary>
        public Task<int> MapMaterialsAsync() => Task.FromResult(0);
    }
}
