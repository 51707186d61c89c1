/*
 * Checks the Scan Model, Map Package and Tested Details Library view models against fixed data.
 * Offer supplies what a scan could cover, and Scanned supplies three found openings. Library
 * builds the library view model over four tested systems held in a list-backed repository. Library
 * cases call LoadAsync before reading Rows, since the rows come from that repository. The nested
 * classes answer the remaining ports with fixed results.
 */
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.UI.Services;
using BWICCompliance.UI.ViewModels;
using Xunit;

namespace BWICCompliance.Tests;

/// <summary>
/// The view-model rules the windows rest on: Scan Model saves the scope the person chose, Map
/// Package assigns a package to the openings of one family, and the library lists what its
/// filters let through in the order asked for. Each view model is built as its 004 host builds it.
/// </summary>
public class UiViewModelTests
{
    // ---- Scan Model: ToSettings from the choices made ----

    [Fact]
    public void Scan_setup_saves_the_categories_openings_coverage_and_sources_chosen()
    {
        // Building from the default scope ticks every category and opening. This case unticks the
        // doors category and opening o2, covers the whole model, and adds hosts to the link's
        // reading.
        var viewModel = new ScanSetupViewModel(Offer(), ScanScopeSettings.CreateDefault(), IntersectionSettings.CreateDefault());

        viewModel.Categories.Single(c => c.CategoryName == "OST_Doors").IsSelected = false;
        viewModel.Openings.Single(o => o.Key == "o2").IsSelected = false;
        viewModel.IsWholeModel = true;
        viewModel.Links.Single().AsHosts = true;

        ScanScopeSettings settings = viewModel.ToSettings();

        Assert.Equal(ScanCoverage.WholeModel, settings.Coverage);
        Assert.Equal(new[] { "OST_GenericModel" }, settings.OpeningCategories);
        // o3 is in the unticked category, so only o1 of the searchable openings stays ticked.
        Assert.Equal(new[] { "o1" }, settings.OpeningKeys);
        // The active document (null id) and link-1 both read for both purposes.
        Assert.True(settings.Reads(null!, ScanPurpose.Both));
        Assert.True(settings.Reads("link-1", ScanPurpose.Both));
    }

    [Fact]
    public void Scan_setup_saves_every_opening_as_no_keys_and_an_unticked_link_as_unread()
    {
        // Only the link's services choice is changed; every opening stays ticked.
        var viewModel = new ScanSetupViewModel(Offer(), ScanScopeSettings.CreateDefault(), IntersectionSettings.CreateDefault());
        viewModel.Links.Single().AsServices = false;

        ScanScopeSettings settings = viewModel.ToSettings();

        // With every opening ticked, no keys are saved, which stands for all openings in the
        // ticked categories.
        Assert.Empty(settings.OpeningKeys);
        Assert.Equal(new[] { "OST_GenericModel", "OST_Doors" }, settings.OpeningCategories);
        Assert.False(settings.Reads("link-1", ScanPurpose.Services));

        // Read back, the same scope ticks the same choices.
        var again = new ScanSetupViewModel(Offer(), settings, IntersectionSettings.CreateDefault());
        Assert.All(again.Openings, row => Assert.True(row.IsSelected));
        Assert.False(again.Links.Single().AsServices);
    }

    // ---- Map Package: assigning a package to a family ----

    [Fact]
    public void Map_package_assigns_the_package_to_the_family_shown_and_reuses_a_known_spelling()
    {
        // r-9 already carries "Mechanical", making that the known spelling.
        var settings = PackageMappingSettings.CreateDefault();
        settings.Assign("r-9", "Mechanical", "Other", "T");
        int saves = 0;
        // persist counts saves, and the scanned rows come from Scanned.
        var viewModel = new MapPackageViewModel(Scanned(), settings, persist: () => saves++);

        // Searching "Round" leaves r-1 and r-2, and SelectAll selects only those.
        viewModel.Search = "Round";
        viewModel.SelectAll();
        // "  mechanical " is trimmed and matched without case to the known "Mechanical", which is
        // the spelling stored.
        viewModel.PackageName = "  mechanical ";
        Assert.True(viewModel.CanAssign);
        viewModel.Assign();

        Assert.Equal("Mechanical", settings.PackageFor("r-1"));
        Assert.Equal("Mechanical", settings.PackageFor("r-2"));
        Assert.Equal(string.Empty, settings.PackageFor("q-1"));
        Assert.Equal(1, saves);
        // Only r-1 and r-2 show as mapped; r-9 is not a scanned row.
        Assert.Equal(2, viewModel.All.Count(row => row.IsMapped));

        // A save that fails is what the status goes on saying.
        var unsaved = new MapPackageViewModel(Scanned(), PackageMappingSettings.CreateDefault(),
            persist: () => throw new InvalidOperationException("The disk is full."));
        unsaved.SelectAll();
        unsaved.PackageName = "Electrical";
        unsaved.Assign();
        // The exception's message is appended to the status text.
        Assert.Equal("The mappings could not be saved: The disk is full.", unsaved.StatusText);
    }

    [Fact]
    public void Map_package_refuses_an_unusable_name_and_removing_clears_only_the_selected()
    {
        var settings = PackageMappingSettings.CreateDefault();
        var viewModel = new MapPackageViewModel(Scanned(), settings, persist: () => { });
        viewModel.SelectAll();
        // A blank name cannot be assigned.
        viewModel.PackageName = "   ";
        Assert.False(viewModel.CanAssign);

        viewModel.PackageName = "Electrical";
        viewModel.Assign();
        // All three scanned openings now have a package.
        Assert.Equal(3, viewModel.MappedCount);

        viewModel.ClearSelection();
        // Only q-1 is selected, so removing clears its package and leaves both round openings
        // mapped.
        viewModel.SetSelection(viewModel.All.Where(row => row.FamilyName == "Square Opening"), true);
        viewModel.RemoveSelected();

        Assert.Equal(string.Empty, settings.PackageFor("q-1"));
        Assert.Equal("Electrical", settings.PackageFor("r-1"));
    }

    // ---- Tested Details Library: filters and sort ----

    [Fact]
    public async Task Library_lists_by_reference_hides_archived_and_reverses_on_request()
    {
        // By default rows are sorted by reference ascending and archived R-3 is hidden, so 3 of
        // the 4 records show.
        var viewModel = Library(out _);
        await viewModel.LoadAsync();

        Assert.Equal(new[] { "R-1", "R-2", "R-4" }, References(viewModel));
        Assert.Contains("3 of 4", viewModel.ViewSummary);

        viewModel.SortDescending = true;
        Assert.Equal(new[] { "R-4", "R-2", "R-1" }, References(viewModel));

        // By title the order is "Batt for walls", "Collar for walls", "Wrap for floors", which
        // gives R-4, R-2, R-1.
        viewModel.SortBy = LibrarySort.Title;
        viewModel.SortDescending = false;
        Assert.Equal(new[] { "R-4", "R-2", "R-1" }, References(viewModel));

        viewModel.IncludeArchived = true;
        Assert.Contains("R-3", References(viewModel));
    }

    [Fact]
    public async Task Library_filters_by_manufacturer_host_rating_product_state_and_text()
    {
        var viewModel = Library(out _);
        await viewModel.LoadAsync();

        // m-1 owns R-2 and the archived R-3, and R-3 shows only once archived records are
        // included.
        viewModel.ManufacturerFilter = "m-1";
        Assert.Equal(new[] { "R-2" }, References(viewModel));
        viewModel.IncludeArchived = true;
        Assert.Equal(new[] { "R-2", "R-3" }, References(viewModel));
        // Clearing the filters also turns the archived switch back off, leaving the three
        // unarchived rows.
        viewModel.ClearFiltersCommand.Execute(null);
        Assert.Equal(3, viewModel.Rows.Count);

        // Only R-1 has a floor host.
        viewModel.HostKindFilter = HostKind.Floor;
        Assert.Equal(new[] { "R-1" }, References(viewModel));
        viewModel.HostKindFilter = null;

        // A rating that cannot be read is not met, so R-4 ("unrated") drops out with R-2 (EI 60).
        viewModel.MinimumFireRating = 90;
        Assert.Equal(new[] { "R-1" }, References(viewModel));
        viewModel.MinimumFireRating = null;

        // p-collar belongs to R-2, R-3 and R-4; R-3 is archived, so R-2 and R-4 remain.
        viewModel.ProductChoices.Single(p => p.Product.Id == "p-collar").IsSelected = true;
        Assert.Equal(new[] { "R-2", "R-4" }, References(viewModel));
        viewModel.ClearFiltersCommand.Execute(null);

        // Asking for archived records by state lists them without the archived switch.
        viewModel.LifecycleFilter = LifecycleState.Archived;
        Assert.Equal(new[] { "R-3" }, References(viewModel));
        viewModel.LifecycleFilter = null;

        // "wrap floor" is not a substring of "Wrap for floors", so the words are matched
        // separately. No row matches both "wrap" and "wall".
        viewModel.SearchText = "wrap floor";
        Assert.Equal(new[] { "R-1" }, References(viewModel));
        viewModel.SearchText = "wrap wall";
        Assert.Empty(viewModel.Rows);
        Assert.Contains("No system matches", viewModel.ViewSummary);
    }

    [Fact]
    public async Task Library_keeps_the_selection_and_offers_only_the_actions_the_record_allows()
    {
        var viewModel = Library(out _);
        await viewModel.LoadAsync();

        // Changing the sort keeps the same record selected.
        viewModel.SelectedRow = viewModel.Rows.Single(r => r.System.SystemReference == "R-2");
        viewModel.SortDescending = true;
        Assert.Equal("R-2", viewModel.SelectedRow?.System.SystemReference);

        // R-2 was built through Verified, so Edit is listed but unavailable, with the reason in
        // its tooltip.
        LibraryActionViewModel edit = viewModel.Actions.Single(a => a.Action == LibraryAction.Edit);
        Assert.False(edit.IsAvailable);
        Assert.Contains("verified record cannot be edited", edit.Tooltip);
        // No data pack reader was given, so Import says why rather than failing when pressed.
        Assert.False(viewModel.Actions.Single(a => a.Action == LibraryAction.Import).IsAvailable);

        // Searching "R-1" filters R-2 out of the rows, which clears the selection, and with
        // nothing selected Archive is unavailable.
        viewModel.SearchText = "R-1";
        Assert.Null(viewModel.SelectedRow);
        Assert.False(viewModel.Actions.Single(a => a.Action == LibraryAction.Archive).IsAvailable);
    }

    // ---- what the views are built from ----

    private static ScanScopeOffer Offer() => new(
        "Level 1",
        activeViewIsScannable: true,
        activeViewCaveat: null,
        new[]
        {
            new ScanCategoryOffer("OST_GenericModel", "Generic Models", 2, 2),
            new ScanCategoryOffer("OST_Doors", "Doors", 1, 1),
        },
        new[] { new ScanLinkOffer("link-1", "Services.rvt", true, true, null) },
        new[]
        {
            new ScanOpeningOffer("o1", "Round Opening", "150", "Level 1", "OST_GenericModel", true),
            new ScanOpeningOffer("o2", "Round Opening", "200", "Level 1", "OST_GenericModel", true),
            new ScanOpeningOffer("o3", "Door Opening", "900", "Level 1", "OST_Doors", true),
        });

    /// <summary>
    /// r-1 and r-2 share the Round Opening family that the Map Package search picks out; q-1 is the
    /// only Square Opening.
    /// </summary>
    private static IReadOnlyList<ScannedOpening> Scanned() => new[]
    {
        new ScannedOpening("r-1", "Round Opening", "150", "Level 1", "W-01", 101),
        new ScannedOpening("r-2", "Round Opening", "200", "Level 2", "W-02", 102),
        new ScannedOpening("q-1", "Square Opening", "300x300", "Level 1", "W-03", 103),
    };

    /// <summary>
    /// Lists the references of the rows currently shown, in display order.
    /// </summary>
    private static string[] References(TestedDetailsLibraryViewModel viewModel)
        => viewModel.Rows.Select(row => row.System.SystemReference).ToArray();

    /// <summary>The library view model as LibraryWindowHost builds it, over four records.</summary>
    private static TestedDetailsLibraryViewModel Library(out Repository repository)
    {
        // Four records over two manufacturers: R-1 a draft floor system, R-2 a verified wall
        // system, R-3 archived, and R-4 rejected with a rating that cannot be read.
        repository = new Repository(
            new[]
            {
                System("s-1", "m-2", "R-1", "Wrap for floors", LifecycleState.Draft, HostKind.Floor, "EI 120", "p-wrap"),
                Verified(System("s-2", "m-1", "R-2", "Collar for walls", LifecycleState.Verified, HostKind.Wall, "EI 60", "p-collar")),
                System("s-3", "m-1", "R-3", "Old collar", LifecycleState.Archived, HostKind.Wall, "EI 60", "p-collar"),
                System("s-4", "m-2", "R-4", "Batt for walls", LifecycleState.Rejected, HostKind.Wall, "unrated", "p-collar"),
            },
            new[] { new Manufacturer("m-1", "Acme Seals", "GB", null!, true), new Manufacturer("m-2", "Bolt Fire", "GB", null!, true) },
            new[]
            {
                new Product("p-collar", "m-1", "Pipe collar", null!, "Collar", null!, false),
                new Product("p-wrap", "m-2", "Pipe wrap", null!, "Wrap", null!, false),
            });

        // No data pack reader or writer is given, which is why Import is unavailable in the
        // selection case.
        return new TestedDetailsLibraryViewModel(
            repository,
            new User(),
            new Dialogs(),
            new Clock(),
            new Logger(),
            authoringLauncher: new Authoring(),
            mappingsLauncher: new Mappings(),
            libraryPackReader: null,
            libraryPackWriter: null);
    }

    /// <summary>
    /// One host, one service and one evidence document, with ids formed from the system id plus -h,
    /// -s or -e. Everything the library view does not filter on is left null or unbounded.
    /// </summary>
    private static TestedSystem System(
        string id, string manufacturer, string reference, string title, LifecycleState state,
        HostKind host, string rating, string product)
    {
        return new TestedSystem(
            id, manufacturer, title, EvidenceBasis.Tested, state, 1, reference, null!, DataProvenance.Manual, null!,
            new[] { product },
            new[] { new HostSpec(id + "-h", host, HostMaterialFamily.Unknown, RigidityClass.Unstated, BoundedSpec.Unbounded, rating, null!) },
            new[]
            {
                new ServiceSpec(id + "-s", ServiceType.Pipe, ServiceMaterial.Unknown, ServiceFormFactor.Circular,
                    BoundedSpec.Create(0, 110), BoundedSpec.Unbounded, BoundedSpec.Unbounded, BoundedSpec.Unbounded,
                    null, null!, null!, null!, BoundedSpec.Unbounded),
            },
            null!, null!,
            new[] { new EvidenceDocument(id + "-e", "Report " + reference, EvidenceDocumentType.TestReport, reference, null!, null, null!, null!, null!, null, null!, null!, null!, false) },
            null!, LibraryScope.Company, null, null, false, null!);
    }

    private static TestedSystem Verified(TestedSystem system)
    {
        // The hash is computed from the system as passed in, before the approval is attached.
        var approval = new VerificationRecord("v-1", "reviewer", VerificationDecision.Approved, DateTimeOffset.UnixEpoch,
            TestedSystemHash.Compute(system), null!);
        // Copies every field of the system and adds only the approval.
        return new TestedSystem(
            system.Id, system.ManufacturerId, system.Title, system.EvidenceBasis, system.LifecycleState, system.Revision,
            system.SystemReference, system.Classification, system.DataProvenance, system.VerifiedBy, system.ProductIds,
            system.HostSpecs, system.ServiceSpecs, system.OpeningSpec, system.InstallationRequirements, system.Evidence,
            approval, system.Scope, system.ValidFrom, system.ValidTo, system.IsMasterLock, system.Notes);
    }

    /// <summary>
    /// Keeps the systems in a list. Saving a draft and applying a transition both replace any
    /// record with the same Id, and GetMatchableAsync returns only systems available for automatic
    /// matching.
    /// </summary>
    private sealed class Repository : ITestedSystemRepository
    {
        private readonly List<TestedSystem> _systems;
        private readonly IReadOnlyList<Manufacturer> _manufacturers;
        private readonly IReadOnlyList<Product> _products;

        public Repository(IEnumerable<TestedSystem> systems, IReadOnlyList<Manufacturer> manufacturers, IReadOnlyList<Product> products)
        {
            _systems = systems.ToList();
            _manufacturers = manufacturers;
            _products = products;
        }

        public Task<IReadOnlyList<TestedSystem>> GetMatchableAsync(LibraryQuery query, CancellationToken cancellationToken = default)
            => Task.FromResult<IReadOnlyList<TestedSystem>>(_systems.Where(s => s.IsAvailableForAutomaticMatching).ToList());

        public Task<IReadOnlyList<TestedSystem>> GetAllAsync(LibraryQuery query, CancellationToken cancellationToken = default)
            => Task.FromResult<IReadOnlyList<TestedSystem>>(_systems.ToList());

        public Task<TestedSystem?> GetByIdAsync(string id, CancellationToken cancellationToken = default)
            => Task.FromResult(_systems.FirstOrDefault(s => s.Id == id));

        public Task SaveDraftAsync(TestedSystem system, CancellationToken cancellationToken = default)
        {
            // Removing before adding keeps one record per Id.
            _systems.RemoveAll(s => s.Id == system.Id);
            _systems.Add(system);
            return Task.CompletedTask;
        }

        public Task ApplyTransitionAsync(TestedSystem system, CancellationToken cancellationToken = default)
            => SaveDraftAsync(system, cancellationToken);

        public Task<IReadOnlyList<Manufacturer>> GetManufacturersAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(_manufacturers);

        public Task<IReadOnlyList<Product>> GetProductsAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(_products);

        public Task SaveManufacturerAsync(Manufacturer manufacturer, LibraryScope scope = LibraryScope.Project, CancellationToken cancellationToken = default)
            => Task.CompletedTask;

        public Task SaveProductAsync(Product product, LibraryScope scope = LibraryScope.Project, CancellationToken cancellationToken = default)
            => Task.CompletedTask;

        /// <summary>
        /// The version carries a fixed hash text and the current number of systems.
        /// </summary>
        public Task<LibraryVersion> GetVersionAsync(LibraryQuery query, CancellationToken cancellationToken = default)
            => Task.FromResult(new LibraryVersion("sha256:test", _systems.Count, DateTimeOffset.UnixEpoch));

        public Task<int> DeleteDemoDataAsync(CancellationToken cancellationToken = default) => Task.FromResult(0);

        /// <summary>
        /// Deleting removes the record with that Id whatever its state.
        /// </summary>
        public Task DeleteArchivedAsync(string id, CancellationToken cancellationToken = default)
        {
            _systems.RemoveAll(s => s.Id == id);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Confirm always answers yes, and both file pickers return no file.
    /// </summary>
    private sealed class Dialogs : IDialogService
    {
        public Task ShowInfoAsync(string title, string message) => Task.CompletedTask;
        public Task ShowWarningAsync(string title, string message) => Task.CompletedTask;
        public Task<bool> ConfirmAsync(string title, string message, string acceptText, string cancelText) => Task.FromResult(true);
        public Task<string?> PickSaveFileAsync(string title, string filter, string defaultFileName) => Task.FromResult<string?>(null);
        public Task<string?> PickOpenFileAsync(string title, string filter) => Task.FromResult<string?>(null);
    }

    /// <summary>
    /// Every launch reports that nothing was done.
    /// </summary>
    private sealed class Authoring : IAuthoringLauncher
    {
        public Task<bool> AddAsync() => Task.FromResult(false);
        public Task<bool> EditAsync(TestedSystem draft) => Task.FromResult(false);
        public Task<bool> DuplicateAsync(TestedSystem source) => Task.FromResult(false);
        public Task<bool> CreateRevisionAsync(TestedSystem source) => Task.FromResult(false);
    }

    private sealed class Mappings : IMaterialMappingLauncher
    {
        /// <summary>
        /// Reports no materials mapped.
        /// </summary>
        public Task<int> MapMaterialsAsync() => Task.FromResult(0);
    }

    private sealed class User : IUserContext
    {
        public string Identity => "tester";
        public string DisplayName => "Tester";
    }

    private sealed class Clock : IClock
    {
        /// <summary>
        /// A fixed instant, so any time the view model records does not vary between runs.
        /// </summary>
        public DateTimeOffset UtcNow => new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.Zero);
    }

    private sealed class Logger : IAppLogger
    {
        public void Debug(string message) { }
        public void Info(string message) { }
        public void Warn(string message) { }
        public void Error(string message, Exception? exception = null) { }
        public IAppLogger ForScope(string scope) => this;
    }
}
