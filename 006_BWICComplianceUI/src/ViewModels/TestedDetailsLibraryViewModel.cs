using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;
using BWICCompliance.UI.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// The Tested Details Library: every record the library holds, filtered and sorted as the user
/// asks, with the library's actions for the selected record in a bar beneath.
/// </summary>
/// <remarks>
/// <para>
/// What is listed is decided by Core's <see cref="LibraryBrowser"/> and how a record reads by
/// <see cref="LibraryRowProjector"/>; whether an action is open, and why not, by
/// <see cref="LibraryActions"/>. This view model only gathers the user's choices and carries the
/// actions out.
/// </para>
/// <para>
/// A lifecycle action records a decision and never edits the record; authoring is done in the
/// editor <see cref="IAuthoringLauncher"/> opens.
/// </para>
/// </remarks>
public sealed partial class TestedDetailsLibraryViewModel : ViewModelBase
{
    private readonly ITestedSystemRepository _repository;
    private readonly IUserContext _userContext;
    private readonly IDialogService _dialogs;
    private readonly IClock _clock;
    private readonly IAppLogger _logger;
    private readonly IAuthoringLauncher _authoringLauncher;
    private readonly IMaterialMappingLauncher _mappingsLauncher;
    private readonly ILibraryDataPackReader? _libraryPackReader;
    private readonly ILibraryDataPackWriter? _libraryPackWriter;

    /// <summary>The product ids ticked in <see cref="ProductChoices"/>; every choice shares it.</summary>
    private readonly ObservableCollection<string> _productFilter = new();

    private IReadOnlyList<TestedSystem> _systems = Array.Empty<TestedSystem>();
    private IReadOnlyList<Product> _products = Array.Empty<Product>();
    private LibraryNames _names = LibraryNames.Empty;
    private LibraryView? _view;

    /// <summary>Set while several filters change at once, so the list is rebuilt once at the end.</summary>
    private bool _applying;

    /// <summary>Words every one of which must appear in a record.</summary>
    [ObservableProperty]
    private string _searchText = string.Empty;

    /// <summary>The manufacturer id listed, or null for every manufacturer.</summary>
    [ObservableProperty]
    private string? _manufacturerFilter;

    /// <summary>The host kind listed, or null for every kind.</summary>
    [ObservableProperty]
    private HostKind? _hostKindFilter;

    /// <summary>The service type listed, or null for every type.</summary>
    [ObservableProperty]
    private ServiceType? _serviceTypeFilter;

    /// <summary>The review state listed, or null for every state.</summary>
    [ObservableProperty]
    private LifecycleState? _lifecycleFilter;

    /// <summary>The evidence basis listed, or null for every basis.</summary>
    [ObservableProperty]
    private EvidenceBasis? _evidenceFilter;

    /// <summary>The library listed, or null for every library.</summary>
    [ObservableProperty]
    private LibraryScope? _scopeFilter;

    /// <summary>The fire rating, in minutes, a record's host must reach; null for any.</summary>
    [ObservableProperty]
    private int? _minimumFireRating;

    /// <summary>A service size, in millimetres as typed, that a record must cover; blank for any.</summary>
    [ObservableProperty]
    private string _serviceSize = string.Empty;

    /// <summary>Whether demo records are listed. On by default.</summary>
    [ObservableProperty]
    private bool _includeDemoData = true;

    /// <summary>Whether archived records are listed. Off by default.</summary>
    [ObservableProperty]
    private bool _includeArchived;

    /// <summary>Whether only records the matcher may select are listed.</summary>
    [ObservableProperty]
    private bool _matchableOnly;

    /// <summary>What the records are ordered by.</summary>
    [ObservableProperty]
    private LibrarySort _sortBy = LibrarySort.SystemReference;

    /// <summary>Whether the order is reversed.</summary>
    [ObservableProperty]
    private bool _sortDescending;

    /// <summary>The record the actions apply to.</summary>
    [ObservableProperty]
    private LibraryRow? _selectedRow;

    /// <summary>What the last action did, or why it could not.</summary>
    [ObservableProperty]
    private string _statusMessage = string.Empty;

    /// <summary>How many records are listed and how many the filter hides.</summary>
    [ObservableProperty]
    private string _viewSummary = string.Empty;

    /// <param name="repository">The library.</param>
    /// <param name="userContext">Who decides, for the decisions recorded.</param>
    /// <param name="dialogs">Confirmations, messages and file pickers.</param>
    /// <param name="clock">When a decision is made or a list exported.</param>
    /// <param name="logger">Records why an action failed.</param>
    /// <param name="authoringLauncher">Opens the editor for Add, Edit, Duplicate and Create Revision.</param>
    /// <param name="mappingsLauncher">Starts Map Materials.</param>
    /// <param name="libraryPackReader">Reads a data pack to import; null leaves Import unavailable.</param>
    /// <param name="libraryPackWriter">Writes a record as a data pack; null leaves Export Tested Detail unavailable.</param>
    public TestedDetailsLibraryViewModel(
        ITestedSystemRepository repository,
        IUserContext userContext,
        IDialogService dialogs,
        IClock clock,
        IAppLogger logger,
        IAuthoringLauncher authoringLauncher,
        IMaterialMappingLauncher mappingsLauncher,
        ILibraryDataPackReader? libraryPackReader = null,
        ILibraryDataPackWriter? libraryPackWriter = null)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _userContext = userContext ?? throw new ArgumentNullException(nameof(userContext));
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _logger = (logger ?? throw new ArgumentNullException(nameof(logger))).ForScope(nameof(TestedDetailsLibraryViewModel));
        _authoringLauncher = authoringLauncher ?? throw new ArgumentNullException(nameof(authoringLauncher));
        _mappingsLauncher = mappingsLauncher ?? throw new ArgumentNullException(nameof(mappingsLauncher));
        _libraryPackReader = libraryPackReader;
        _libraryPackWriter = libraryPackWriter;

        foreach (LibraryAction action in LibraryActions.All)
        {
            Actions.Add(new LibraryActionViewModel(action, () => RunAsync(action)));
        }

        // Ticking a product changes the shared list, which is the only signal a choice gives.
        _productFilter.CollectionChanged += (_, _) => ApplyView();

        HostKindOptions = Options<HostKind>("All hosts", HostKind.Unknown);
        ServiceTypeOptions = Options<ServiceType>("All services", ServiceType.Unknown);
        LifecycleOptions = Options<LifecycleState>("All states", null);
        EvidenceOptions = Options<EvidenceBasis>("All evidence", null);
        ScopeOptions = Options<LibraryScope>("All libraries", null);
        SortOptions = EnumChoice.Sorted((LibrarySort[])Enum.GetValues(typeof(LibrarySort)), LibrarySort.SystemReference);
        UpdateActions();
    }

    /// <inheritdoc />
    public override string Title => "Tested Details Library";

    /// <summary>The records listed, as they read.</summary>
    public ObservableCollection<LibraryRow> Rows { get; } = new();

    /// <summary>The library's actions, in the order every surface shows them.</summary>
    public ObservableCollection<LibraryActionViewModel> Actions { get; } = new();

    /// <summary>The products a record may be built from; ticking any lists only records citing one of them.</summary>
    public ObservableCollection<ProductChoice> ProductChoices { get; } = new();

    /// <summary>The manufacturers the library holds records of, for the manufacturer filter.</summary>
    public ObservableCollection<FilterOption> ManufacturerOptions { get; } = new();

    /// <summary>The host kinds, for the host filter.</summary>
    public IReadOnlyList<FilterOption> HostKindOptions { get; }

    /// <summary>The service types, for the service filter.</summary>
    public IReadOnlyList<FilterOption> ServiceTypeOptions { get; }

    /// <summary>The review states, for the state filter.</summary>
    public IReadOnlyList<FilterOption> LifecycleOptions { get; }

    /// <summary>The evidence bases, for the evidence filter.</summary>
    public IReadOnlyList<FilterOption> EvidenceOptions { get; }

    /// <summary>The libraries, for the scope filter.</summary>
    public IReadOnlyList<FilterOption> ScopeOptions { get; }

    /// <summary>The fire ratings a record may be asked to reach, in minutes.</summary>
    public IReadOnlyList<FilterOption> FireRatingOptions { get; } = new[]
    {
        new FilterOption(null, "Any fire rating"),
        new FilterOption(30, "30 minutes or more"),
        new FilterOption(60, "60 minutes or more"),
        new FilterOption(90, "90 minutes or more"),
        new FilterOption(120, "120 minutes or more"),
        new FilterOption(240, "240 minutes or more"),
    };

    /// <summary>What the records can be ordered by.</summary>
    public IReadOnlyList<EnumChoice> SortOptions { get; }

    /// <summary>True when the library holds no record at all.</summary>
    public bool IsLibraryEmpty => _systems.Count == 0;

    /// <summary>True when a record is selected.</summary>
    public bool HasSelection => SelectedRow is not null;

    /// <summary>True when any filter narrows the list.</summary>
    public bool IsFiltered => BuildFilter().IsActive;

    /// <summary>Reads the library when the window has loaded.</summary>
    public override async void OnActivated()
    {
        await ReloadSafelyAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Reads every record, manufacturer and product the library holds, then lists them under the
    /// current filter and sort. The selected record stays selected when it is still listed.
    /// </summary>
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            // Demo records are read too: the view's own filter decides whether they are shown.
            var query = new LibraryQuery { IncludeDemoData = true };
            IReadOnlyList<TestedSystem> systems = await _repository.GetAllAsync(query).ConfigureAwait(true);
            IReadOnlyList<Manufacturer> manufacturers = await _repository.GetManufacturersAsync().ConfigureAwait(true);
            IReadOnlyList<Product> products = await _repository.GetProductsAsync().ConfigureAwait(true);

            _systems = systems ?? Array.Empty<TestedSystem>();
            _products = products ?? Array.Empty<Product>();
            _names = new LibraryNames(manufacturers, products);
            FillManufacturers(manufacturers);
            FillProducts(_products);
            OnPropertyChanged(nameof(IsLibraryEmpty));
            ApplyView();
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>The filter the user's choices make.</summary>
    public LibraryFilter BuildFilter()
    {
        return new LibraryFilter
        {
            SearchText = string.IsNullOrWhiteSpace(SearchText) ? null! : SearchText.Trim(),
            ManufacturerIds = string.IsNullOrWhiteSpace(ManufacturerFilter) ? Array.Empty<string>() : new[] { ManufacturerFilter! },
            ProductIds = _productFilter.ToArray(),
            HostKinds = HostKindFilter is { } host ? new[] { host } : Array.Empty<HostKind>(),
            ServiceTypes = ServiceTypeFilter is { } service ? new[] { service } : Array.Empty<ServiceType>(),
            LifecycleStates = LifecycleFilter is { } state ? new[] { state } : Array.Empty<LifecycleState>(),
            EvidenceBases = EvidenceFilter is { } basis ? new[] { basis } : Array.Empty<EvidenceBasis>(),
            Scopes = ScopeFilter is { } scope ? new[] { scope } : Array.Empty<LibraryScope>(),
            MinimumFireRatingMinutes = MinimumFireRating,
            ServiceSizeMillimetres = SizeOrNull(ServiceSize),
            IncludeDemoData = IncludeDemoData,
            // Asking for archived records by state lists them; otherwise the state filter would
            // list nothing, because the browser hides archived records first.
            IncludeArchived = IncludeArchived || LifecycleFilter == LifecycleState.Archived,
            MatchableOnly = MatchableOnly,
        };
    }

    /// <summary>Puts every filter back to its default, which lists every record but archived ones.</summary>
    [RelayCommand]
    private void ClearFilters()
    {
        _applying = true;
        try
        {
            SearchText = string.Empty;
            ManufacturerFilter = null;
            HostKindFilter = null;
            ServiceTypeFilter = null;
            LifecycleFilter = null;
            EvidenceFilter = null;
            ScopeFilter = null;
            MinimumFireRating = null;
            ServiceSize = string.Empty;
            IncludeDemoData = true;
            IncludeArchived = false;
            MatchableOnly = false;
            _productFilter.Clear();
            // A choice does not notify, so the ticks redraw only from fresh choices.
            FillProducts(_products);
        }
        finally
        {
            _applying = false;
        }

        ApplyView();
    }

    /// <summary>Reads the library again.</summary>
    [RelayCommand]
    private Task RefreshAsync() => ReloadSafelyAsync();

    /// <summary>Runs Map Materials for the open model and says how many mappings it saved.</summary>
    [RelayCommand]
    private async Task MapMaterialsAsync()
    {
        try
        {
            int saved = await _mappingsLauncher.MapMaterialsAsync().ConfigureAwait(true);
            StatusMessage = saved switch
            {
                0 => "Map Materials saved no mapping.",
                1 => "Map Materials saved 1 mapping.",
                _ => "Map Materials saved " + saved.ToString(CultureInfo.CurrentCulture) + " mappings.",
            };
        }
        catch (InvalidOperationException ex)
        {
            // The launcher's message is written for the user: no model open, or nothing read.
            StatusMessage = "Map Materials did not run.";
            await _dialogs.ShowWarningAsync("Map Materials", ex.Message).ConfigureAwait(true);
        }
    }

    partial void OnSearchTextChanged(string value) => ApplyView();
    partial void OnManufacturerFilterChanged(string? value) => ApplyView();
    partial void OnHostKindFilterChanged(HostKind? value) => ApplyView();
    partial void OnServiceTypeFilterChanged(ServiceType? value) => ApplyView();
    partial void OnLifecycleFilterChanged(LifecycleState? value) => ApplyView();
    partial void OnEvidenceFilterChanged(EvidenceBasis? value) => ApplyView();
    partial void OnScopeFilterChanged(LibraryScope? value) => ApplyView();
    partial void OnMinimumFireRatingChanged(int? value) => ApplyView();
    partial void OnServiceSizeChanged(string value) => ApplyView();
    partial void OnIncludeDemoDataChanged(bool value) => ApplyView();
    partial void OnIncludeArchivedChanged(bool value) => ApplyView();
    partial void OnMatchableOnlyChanged(bool value) => ApplyView();
    partial void OnSortByChanged(LibrarySort value) => ApplyView();
    partial void OnSortDescendingChanged(bool value) => ApplyView();

    partial void OnSelectedRowChanged(LibraryRow? value)
    {
        OnPropertyChanged(nameof(HasSelection));
        UpdateActions();
    }

    /// <summary>Lists the records the filter lets through, in the order asked for.</summary>
    private void ApplyView()
    {
        if (_applying)
        {
            return;
        }

        string? selectedId = SelectedRow?.System.Id;
        LibraryFilter filter = BuildFilter();
        _view = LibraryBrowser.Browse(_systems, filter, SortBy, SortDescending);
        IReadOnlyList<LibraryRow> rows = LibraryRowProjector.Project(_view, _names);

        Rows.Clear();
        LibraryRow? reselected = null;
        foreach (LibraryRow row in rows)
        {
            Rows.Add(row);
            if (selectedId is not null && string.Equals(row.System.Id, selectedId, StringComparison.Ordinal))
            {
                reselected = row;
            }
        }

        SelectedRow = reselected;
        ViewSummary = _view.Describe();
        OnPropertyChanged(nameof(IsFiltered));
    }

    /// <summary>Re-reads each action's availability for the selected record.</summary>
    private void UpdateActions()
    {
        TestedSystem? system = SelectedRow?.System;
        foreach (LibraryActionViewModel action in Actions)
        {
            action.Update(LibraryActions.Evaluate(action.Action, system!), Unsupported(action.Action));
        }
    }

    /// <summary>Why an action cannot run in this session whatever the record, or null when it can.</summary>
    private string? Unsupported(LibraryAction action) => action switch
    {
        LibraryAction.Import when _libraryPackReader is null => "Importing a data pack is not available in this session.",
        LibraryAction.ExportRecord when _libraryPackWriter is null => "Exporting a tested detail is not available in this session.",
        _ => null,
    };

    /// <summary>Carries out one action for the selected record, then reads the library again if it changed.</summary>
    private async Task RunAsync(LibraryAction action)
    {
        TestedSystem? system = SelectedRow?.System;

        // Availability is asked again at the moment of running: the record may have changed since
        // the bar was drawn.
        ActionAvailability availability = LibraryActions.Evaluate(action, system!);
        string? unsupported = Unsupported(action);
        if (!availability.IsAvailable || unsupported is not null)
        {
            StatusMessage = unsupported ?? availability.Refusal;
            return;
        }

        bool changed;
        try
        {
            changed = action switch
            {
                LibraryAction.Add => await _authoringLauncher.AddAsync().ConfigureAwait(true),
                LibraryAction.Edit => await _authoringLauncher.EditAsync(system!).ConfigureAwait(true),
                LibraryAction.Duplicate => await _authoringLauncher.DuplicateAsync(system!).ConfigureAwait(true),
                LibraryAction.CreateRevision => await _authoringLauncher.CreateRevisionAsync(system!).ConfigureAwait(true),
                LibraryAction.SubmitForReview => await SubmitAsync(system!).ConfigureAwait(true),
                LibraryAction.Approve => await DecideAsync(system!, approve: true).ConfigureAwait(true),
                LibraryAction.Reject => await DecideAsync(system!, approve: false).ConfigureAwait(true),
                LibraryAction.Archive => await ArchiveAsync(system!).ConfigureAwait(true),
                LibraryAction.Remove => await RemoveAsync(system!).ConfigureAwait(true),
                LibraryAction.ViewEvidence => await ViewEvidenceAsync(system!).ConfigureAwait(true),
                LibraryAction.Import => await ImportAsync().ConfigureAwait(true),
                LibraryAction.Export => await ExportListAsync().ConfigureAwait(true),
                LibraryAction.ExportRecord => await ExportRecordAsync(system!).ConfigureAwait(true),
                _ => false,
            };
        }
        catch (Exception ex) when (ex is InvalidOperationException || ex is IOException
            || ex is UnauthorizedAccessException || ex is ArgumentException)
        {
            _logger.Error(LibraryActions.Label(action) + " failed.", ex);
            StatusMessage = LibraryActions.Label(action) + " did not complete.";
            await _dialogs.ShowWarningAsync(LibraryActions.Label(action), ex.Message).ConfigureAwait(true);
            // A failure part way may still have changed the library, so it is read again.
            changed = true;
        }

        if (changed)
        {
            await ReloadSafelyAsync().ConfigureAwait(true);
        }
    }

    private async Task<bool> SubmitAsync(TestedSystem system)
    {
        await _repository.ApplyTransitionAsync(Moved(system, LifecycleState.PendingReview, null)).ConfigureAwait(true);
        StatusMessage = Name(system) + " is awaiting review.";
        return true;
    }

    /// <summary>
    /// Records a reviewer's decision, tied to the content they read, so a later change to the
    /// record shows as content nobody signed off.
    /// </summary>
    private async Task<bool> DecideAsync(TestedSystem system, bool approve)
    {
        string question = approve
            ? "Approve " + Name(system) + "?\n\nApproving states that every value in the record has been checked "
              + "against its evidence. From then on it can be matched to openings, and it can no longer be edited."
            : "Reject " + Name(system) + "?\n\nIt will not be matched. It can be returned to draft for correction, or archived.";
        bool confirmed = await _dialogs.ConfirmAsync(
            approve ? "Approve" : "Reject", question,
            acceptText: approve ? "Approve" : "Reject", cancelText: "Cancel").ConfigureAwait(true);
        if (!confirmed)
        {
            StatusMessage = "Nothing was decided.";
            return false;
        }

        var verification = new VerificationRecord(
            Guid.NewGuid().ToString("N"),
            _userContext.Identity,
            approve ? VerificationDecision.Approved : VerificationDecision.Rejected,
            _clock.UtcNow,
            TestedSystemHash.Compute(system),
            comments: null!);
        LifecycleState next = approve ? LifecycleState.Verified : LifecycleState.Rejected;
        await _repository.ApplyTransitionAsync(Moved(system, next, verification)).ConfigureAwait(true);
        StatusMessage = Name(system) + (approve ? " is verified." : " was rejected.");
        return true;
    }

    private async Task<bool> ArchiveAsync(TestedSystem system)
    {
        bool confirmed = await _dialogs.ConfirmAsync(
            "Archive",
            "Archive " + Name(system) + "?\n\nIt stops being matched from now on. It stays in the library, "
            + "and assessments already recorded against it still resolve.",
            acceptText: "Archive", cancelText: "Cancel").ConfigureAwait(true);
        if (!confirmed)
        {
            StatusMessage = "Nothing was archived.";
            return false;
        }

        // Archiving is not a review decision, so no verification is recorded with it.
        await _repository.ApplyTransitionAsync(Moved(system, LifecycleState.Archived, null)).ConfigureAwait(true);
        StatusMessage = Name(system) + " is archived.";
        return true;
    }

    private async Task<bool> RemoveAsync(TestedSystem system)
    {
        bool confirmed = await _dialogs.ConfirmAsync(
            "Remove",
            "Remove " + Name(system) + " from the library for good?\n\nThis cannot be undone.",
            acceptText: "Remove", cancelText: "Cancel").ConfigureAwait(true);
        if (!confirmed)
        {
            StatusMessage = "Nothing was removed.";
            return false;
        }

        await _repository.DeleteArchivedAsync(system.Id).ConfigureAwait(true);
        StatusMessage = Name(system) + " was removed.";
        return true;
    }

    /// <summary>Lists the documents the record cites and where each can be read.</summary>
    private async Task<bool> ViewEvidenceAsync(TestedSystem system)
    {
        var text = new StringBuilder();
        foreach (EvidenceDocument document in system.Evidence)
        {
            text.Append("• ").Append(LibraryRowProjector.Words(document.DocumentType)).Append(": ")
                .Append(LibraryRowProjector.Text(document.DocumentName));
            if (!string.IsNullOrWhiteSpace(document.DocumentReference))
            {
                text.Append(" (").Append(document.DocumentReference.Trim()).Append(')');
            }
            text.AppendLine();

            string? where = !string.IsNullOrWhiteSpace(document.LocalFilePath) ? document.LocalFilePath
                : !string.IsNullOrWhiteSpace(document.SourceUrl) ? document.SourceUrl
                : null;
            text.Append("    ").AppendLine(where ?? "No file or address is recorded for it.");
        }

        await _dialogs.ShowInfoAsync("Evidence — " + Name(system), text.ToString().TrimEnd()).ConfigureAwait(true);
        return false;
    }

    /// <summary>
    /// Reads a data pack and adds what it brings as drafts, each under an id the library does not
    /// hold yet. Nothing it brings is matched until it has been reviewed.
    /// </summary>
    private async Task<bool> ImportAsync()
    {
        string? path = await _dialogs.PickOpenFileAsync("Import a library data pack", "Library data pack (*.json)|*.json")
            .ConfigureAwait(true);
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        // A refused pack throws with a message for the user, which RunAsync shows.
        LibraryDataPack pack = _libraryPackReader!.Read(File.ReadAllText(path), Path.GetFileName(path));

        var question = new StringBuilder();
        question.Append("Import '").Append(string.IsNullOrWhiteSpace(pack.Title) ? pack.PackId : pack.Title).Append("'? ")
            .Append(Count(pack.Systems.Count, "tested detail")).Append(" will be added as drafts; none is matched until it is approved.");
        if (pack.Problems.Count > 0)
        {
            question.AppendLine().AppendLine();
            foreach (ValidationProblem problem in pack.Problems)
            {
                question.Append("• ").AppendLine(problem.Message);
            }
        }
        bool confirmed = await _dialogs.ConfirmAsync("Import Data Pack", question.ToString().TrimEnd(),
            acceptText: "Import", cancelText: "Cancel").ConfigureAwait(true);
        if (!confirmed)
        {
            StatusMessage = "Nothing was imported.";
            return false;
        }

        foreach (Manufacturer manufacturer in pack.Manufacturers.Where(m => !m.IsDemoData))
        {
            await _repository.SaveManufacturerAsync(manufacturer, LibraryScope.Company).ConfigureAwait(true);
        }
        foreach (Product product in pack.Products.Where(p => !p.IsDemoData))
        {
            await _repository.SaveProductAsync(product, LibraryScope.Company).ConfigureAwait(true);
        }

        var taken = new HashSet<string>(_systems.Select(s => s.Id), StringComparer.OrdinalIgnoreCase);
        var skipped = new List<string>();
        int imported = 0;
        foreach (TestedSystem system in pack.Systems)
        {
            string id = LibraryIds.MakeUnique(system.Id, taken.Contains);
            // The global library is never written, so a record that claims it lands in the company library.
            LibraryScope scope = system.Scope == LibraryScope.Global ? LibraryScope.Company : system.Scope;
            TestedSystem draft = Copy(system, id, LifecycleState.Draft, null, scope);
            try
            {
                await _repository.SaveDraftAsync(draft).ConfigureAwait(true);
                taken.Add(id);
                imported++;
            }
            catch (InvalidOperationException ex)
            {
                skipped.Add(system.Id + ": " + ex.Message);
            }
        }

        StatusMessage = "Imported " + Count(imported, "tested detail") + " as drafts"
            + (skipped.Count > 0 ? ", " + skipped.Count.ToString(CultureInfo.CurrentCulture) + " not." : ".");
        if (skipped.Count > 0)
        {
            await _dialogs.ShowWarningAsync("Import Data Pack", "Not imported:\n" + string.Join("\n", skipped)).ConfigureAwait(true);
        }
        return true;
    }

    /// <summary>Writes the records listed, as they read, to a CSV file.</summary>
    private async Task<bool> ExportListAsync()
    {
        string? path = await _dialogs.PickSaveFileAsync("Export the library list", "CSV (*.csv)|*.csv", "tested-details-library.csv")
            .ConfigureAwait(true);
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        string csv = LibraryCsvWriter.Write(Rows.ToList(), _view!, Author(), _clock.UtcNow);
        // With a byte-order mark, so a spreadsheet reads the dashes and bullets as written.
        File.WriteAllText(path, csv, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
        StatusMessage = "Exported " + Count(Rows.Count, "record") + " to " + Path.GetFileName(path) + ".";
        return false;
    }

    /// <summary>Writes the selected record as a data pack another library can import.</summary>
    private async Task<bool> ExportRecordAsync(TestedSystem system)
    {
        string? path = await _dialogs.PickSaveFileAsync("Export the tested detail", "Library data pack (*.json)|*.json",
            FileName(system.Id) + ".json").ConfigureAwait(true);
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        string json = _libraryPackWriter!.Write(system, _names, Author(), _clock.UtcNow);
        File.WriteAllText(path, json, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
        StatusMessage = "Exported " + Name(system) + " to " + Path.GetFileName(path) + ".";
        return false;
    }

    private async Task ReloadSafelyAsync()
    {
        try
        {
            await LoadAsync().ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is InvalidOperationException || ex is IOException || ex is ObjectDisposedException)
        {
            _logger.Error("The library could not be read.", ex);
            StatusMessage = "The library could not be read: " + ex.Message;
        }
    }

    private void FillManufacturers(IReadOnlyList<Manufacturer> manufacturers)
    {
        string? chosen = ManufacturerFilter;
        ManufacturerOptions.Clear();
        ManufacturerOptions.Add(new FilterOption(null, "All manufacturers"));

        // Only manufacturers some record belongs to are offered: any other would list nothing.
        var used = new HashSet<string>(_systems.Select(s => s.ManufacturerId ?? string.Empty), StringComparer.OrdinalIgnoreCase);
        foreach (string id in used.Where(id => id.Length > 0)
            .OrderBy(id => _names.Manufacturer(id), StringComparer.CurrentCultureIgnoreCase))
        {
            ManufacturerOptions.Add(new FilterOption(id, _names.Manufacturer(id)));
        }

        // A manufacturer no longer in the library stops narrowing the list.
        if (chosen is not null && !used.Contains(chosen))
        {
            _applying = true;
            ManufacturerFilter = null;
            _applying = false;
        }
    }

    private void FillProducts(IReadOnlyList<Product> products)
    {
        ProductChoices.Clear();
        foreach (Product product in products
            .Where(p => !string.IsNullOrWhiteSpace(p.Id))
            .OrderBy(p => p.Name ?? p.Id, StringComparer.CurrentCultureIgnoreCase))
        {
            ProductChoices.Add(new ProductChoice(product, _productFilter));
        }
    }

    /// <summary>The record moved to <paramref name="state"/>, its content untouched.</summary>
    private static TestedSystem Moved(TestedSystem system, LifecycleState state, VerificationRecord? verification)
        => Copy(system, system.Id, state, verification, system.Scope);

    private static TestedSystem Copy(
        TestedSystem system, string id, LifecycleState state, VerificationRecord? verification, LibraryScope scope)
    {
        // The library keys child rows by their own ids across every system, so a record given a new id (an import
        // beside an earlier one) gives its children ids made from it in the pack reader's pattern: "<id>-H1", "<id>-S1-I1".
        bool renamed = id != system.Id;
        string Child(string prefix, int index) => prefix + (index + 1).ToString(CultureInfo.InvariantCulture);
        return new TestedSystem(
            id, system.ManufacturerId, system.Title, system.EvidenceBasis, state, system.Revision,
            system.SystemReference, system.Classification, system.DataProvenance, system.VerifiedBy,
            system.ProductIds,
            !renamed ? system.HostSpecs : system.HostSpecs.Select((h, i) => h.WithId(Child(id + "-H", i))).ToList(),
            !renamed ? system.ServiceSpecs : system.ServiceSpecs.Select((s, i) => new ServiceSpec(Child(id + "-S", i), s.ServiceType,
                s.Material, s.FormFactor, s.OuterDiameterMillimetres, s.WidthMillimetres, s.HeightMillimetres,
                s.WallThicknessMillimetres, s.MaxServicesPerOpening,
                s.Insulation.Select((r, j) => r.WithId(Child(Child(id + "-S", i) + "-I", j))).ToList(),
                s.MaterialDetail, s.Notes, s.ServiceSeparationMillimetres)).ToList(),
            system.OpeningSpec,
            !renamed ? system.InstallationRequirements
                : system.InstallationRequirements.Select((r, i) => r.WithId(Child(id + "-R", i))).ToList(),
            !renamed ? system.Evidence : system.Evidence.Select((e, i) => new EvidenceDocument(Child(id + "-E", i), e.DocumentName,
                e.DocumentType, e.DocumentReference, e.Revision, e.IssueDate, e.IssuingBody, e.SourceUrl, e.Checksum, e.PageNumber,
                e.DrawingReference, e.LocalFilePath, e.Notes, e.IsDemoData)).ToList(),
            verification!, scope,
            system.ValidFrom, system.ValidTo, system.IsMasterLock, system.Notes, system.SupersedesId);
    }

    private static IReadOnlyList<FilterOption> Options<TEnum>(string all, TEnum? skip)
        where TEnum : struct, Enum
    {
        var options = new List<FilterOption> { new FilterOption(null, all) };
        foreach (EnumChoice choice in EnumChoice.Sorted((TEnum[])Enum.GetValues(typeof(TEnum)), default(TEnum)))
        {
            // "Not stated" narrows to nothing a person would look for, so it is not offered.
            if (skip is { } left && choice.Value.Equals(left))
            {
                continue;
            }
            options.Add(new FilterOption(choice.Value, choice.Label));
        }
        return options;
    }

    private static double? SizeOrNull(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out double value)
            || double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
            ? value
            : null;
    }

    private string Author() => string.IsNullOrWhiteSpace(_userContext.DisplayName) ? _userContext.Identity : _userContext.DisplayName;

    private static string Name(TestedSystem system)
        => "'" + (string.IsNullOrWhiteSpace(system.SystemReference) ? system.Id : system.SystemReference) + "'";

    private static string Count(int count, string noun)
        => count.ToString(CultureInfo.CurrentCulture) + " " + noun + (count == 1 ? string.Empty : "s");

    private static string FileName(string id)
    {
        var name = new StringBuilder(id.Length);
        foreach (char c in id)
        {
            name.Append(Array.IndexOf(Path.GetInvalidFileNameChars(), c) >= 0 ? '-' : c);
        }
        return name.ToString();
    }
}
