using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;
using BWICCompliance.UI.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// The tested-detail editor: who makes the system and from which products, the host it was tested
/// in and its fire rating, the services it was tested with, and the document that is its evidence.
/// Saving stores a draft, which a reviewer later approves or rejects in the library.
/// </summary>
/// <remarks>
/// <para>
/// A new detail, a duplicate and a revision go to the company library; an edited draft stays in the
/// library it is in. A revision of a global record goes to the company library, because the global
/// library ships with the product and is never written.
/// </para>
/// <para>
/// The editor shows the first host and the first evidence document of a stored record. Every other
/// host and document, and what the editor has no field for, is carried through unchanged.
/// </para>
/// </remarks>
public sealed partial class AddTestedDetailViewModel : ViewModelBase
{
    private readonly ITestedSystemRepository _repository;
    private readonly IUserContext _userContext;
    private readonly IDialogService _dialogs;
    private readonly IClock _clock;
    private readonly IAppLogger _logger;
    private readonly TestedSystem? _source;

    /// <summary>The product ids ticked in <see cref="ProductChoices"/>; shared with every choice.</summary>
    private readonly List<string> _selectedProductIds = new();

    private IReadOnlyList<Manufacturer> _knownManufacturers = Array.Empty<Manufacturer>();
    private IReadOnlyList<Product> _knownProducts = Array.Empty<Product>();
    private bool _loaded;

    /// <summary>The manufacturer's name: one the library knows, or a new one to add.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string _manufacturerName = string.Empty;

    /// <summary>A product to add to the library and cite, when it is not among the ones ticked.</summary>
    [ObservableProperty]
    private string _newProductName = string.Empty;

    /// <summary>The title a person reads in the library.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string _detailTitle = string.Empty;

    /// <summary>The reference of the document the detail records, such as a report number.</summary>
    [ObservableProperty]
    private string _systemReference = string.Empty;

    /// <summary>The classification the document states.</summary>
    [ObservableProperty]
    private string _classification = string.Empty;

    /// <summary>How the evidence behind the detail was produced.</summary>
    [ObservableProperty]
    private EvidenceBasis _evidenceBasis = EvidenceBasis.Tested;

    /// <summary>Wall, floor and so on.</summary>
    [ObservableProperty]
    private HostKind _hostKind;

    /// <summary>What the host is made of.</summary>
    [ObservableProperty]
    private HostMaterialFamily _hostMaterial;

    /// <summary>The thinnest host covered, in millimetres, as typed; blank when not stated.</summary>
    [ObservableProperty]
    private string _minimumThickness = string.Empty;

    /// <summary>The thickest host covered, in millimetres, as typed; blank when not stated.</summary>
    [ObservableProperty]
    private string _maximumThickness = string.Empty;

    /// <summary>The fire rating as the document writes it, for example "EI 60".</summary>
    [ObservableProperty]
    private string _fireRating = string.Empty;

    /// <summary>The evidence document's title.</summary>
    [ObservableProperty]
    private string _documentName = string.Empty;

    /// <summary>What kind of document the evidence is.</summary>
    [ObservableProperty]
    private EvidenceDocumentType _documentType = EvidenceDocumentType.TestReport;

    /// <summary>The reference number the issuer gave the document.</summary>
    [ObservableProperty]
    private string _documentReference = string.Empty;

    /// <summary>Who issued the document.</summary>
    [ObservableProperty]
    private string _issuingBody = string.Empty;

    /// <summary>Where the document can be read: a web address or a file.</summary>
    [ObservableProperty]
    private string _documentLocation = string.Empty;

    /// <summary>Anything else the record says.</summary>
    [ObservableProperty]
    private string _notes = string.Empty;

    /// <summary>What the last action did, or why it could not.</summary>
    [ObservableProperty]
    private string _statusMessage = string.Empty;

    /// <summary>The item selected in <see cref="Services"/>, which Remove Service takes away.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RemoveServiceCommand))]
    private TestedServiceRow? _selectedService;

    /// <param name="repository">Where the draft, and any new manufacturer or product, is stored.</param>
    /// <param name="userContext">Who is authoring, for the record.</param>
    /// <param name="dialogs">Reports a save that failed.</param>
    /// <param name="clock">When the evidence was attached.</param>
    /// <param name="logger">Records why a save failed.</param>
    /// <param name="mode">What the editor was opened to do.</param>
    /// <param name="source">The record edited, copied or revised; null only for <see cref="AuthoringMode.Add"/>.</param>
    public AddTestedDetailViewModel(
        ITestedSystemRepository repository,
        IUserContext userContext,
        IDialogService dialogs,
        IClock clock,
        IAppLogger logger,
        AuthoringMode mode = AuthoringMode.Add,
        TestedSystem? source = null)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _userContext = userContext ?? throw new ArgumentNullException(nameof(userContext));
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _logger = (logger ?? throw new ArgumentNullException(nameof(logger))).ForScope(nameof(AddTestedDetailViewModel));

        if (mode != AuthoringMode.Add && source is null)
        {
            throw new ArgumentNullException(nameof(source), "Only a new tested detail starts from nothing.");
        }

        Mode = mode;
        _source = mode == AuthoringMode.Add ? null : source;

        if (_source is not null)
        {
            Fill(_source);
        }
        else
        {
            Services.Add(new TestedServiceRow());
        }
    }

    /// <summary>Raised when the editor is done, saved or not. May be raised more than once.</summary>
    public event EventHandler? Closed;

    /// <summary>What the editor was opened to do.</summary>
    public AuthoringMode Mode { get; }

    /// <inheritdoc />
    public override string Title => Mode switch
    {
        AuthoringMode.Edit => "Edit Tested Detail",
        AuthoringMode.Duplicate => "Duplicate Tested Detail",
        AuthoringMode.Revise => "Create Revision",
        _ => "Add Tested Detail",
    };

    /// <summary>What saving will do, in a sentence.</summary>
    public string Instruction => Mode switch
    {
        AuthoringMode.Edit => "Saving replaces this draft. It stays a draft until it is submitted for review.",
        AuthoringMode.Revise => "Saving stores revision " + NextRevision.ToString(CultureInfo.InvariantCulture)
            + " as a draft. The record it revises is left as it is.",
        _ => "Saving stores a draft in the company library. It is not matched until it has been reviewed and approved.",
    };

    /// <summary>True once the user saved a draft.</summary>
    public bool Saved { get; private set; }

    /// <summary>The manufacturers the library knows, by name.</summary>
    public ObservableCollection<string> Manufacturers { get; } = new();

    /// <summary>The products the library knows; ticking one cites it.</summary>
    public ObservableCollection<ProductChoice> ProductChoices { get; } = new();

    /// <summary>The services the detail was tested with.</summary>
    public ObservableCollection<TestedServiceRow> Services { get; } = new();

    /// <summary>What stops the draft being saved (errors) or travels with it (warnings).</summary>
    public ObservableCollection<ProblemViewModel> Problems { get; } = new();

    /// <summary>True when there is anything in <see cref="Problems"/>.</summary>
    public bool HasProblems => Problems.Count > 0;

    /// <summary>Every evidence basis, for the pick list.</summary>
    public IReadOnlyList<EnumChoice> EvidenceBases { get; } = EnumChoice.Sorted(Every<EvidenceBasis>(), EvidenceBasis.Tested);

    /// <summary>Every host kind, for the pick list.</summary>
    public IReadOnlyList<EnumChoice> HostKinds { get; } = EnumChoice.Sorted(Every<HostKind>(), HostKind.Unknown);

    /// <summary>Every host material, for the pick list.</summary>
    public IReadOnlyList<EnumChoice> HostMaterials { get; } = EnumChoice.Sorted(Every<HostMaterialFamily>(), HostMaterialFamily.Unknown);

    /// <summary>Every kind of evidence document, for the pick list.</summary>
    public IReadOnlyList<EnumChoice> DocumentTypes { get; } = EnumChoice.Sorted(Every<EvidenceDocumentType>(), EvidenceDocumentType.TestReport);

    private int NextRevision => _source is null ? 1 : _source.Revision + 1;

    /// <summary>Reads the manufacturers and products the library knows, once.</summary>
    public override async void OnActivated()
    {
        try
        {
            await LoadAsync().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            // The editor still works without the pick lists: a name typed is added as new.
            _logger.Error("The library's manufacturers and products could not be read.", ex);
            StatusMessage = "The library's manufacturers and products could not be read: " + ex.Message;
        }
    }

    /// <summary>Fills the pick lists from the library. Called once the window has loaded.</summary>
    public async Task LoadAsync()
    {
        if (_loaded)
        {
            return;
        }

        _loaded = true;
        _knownManufacturers = await _repository.GetManufacturersAsync().ConfigureAwait(true);
        _knownProducts = await _repository.GetProductsAsync().ConfigureAwait(true);

        Manufacturers.Clear();
        foreach (Manufacturer manufacturer in _knownManufacturers
            .Where(m => !m.IsDemoData && !string.IsNullOrWhiteSpace(m.Name))
            .OrderBy(m => m.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            Manufacturers.Add(manufacturer.Name);
        }

        // The form shows the stored manufacturer by its id until the library's names are read.
        if (_source is not null && string.Equals(ManufacturerName, _source.ManufacturerId, StringComparison.Ordinal))
        {
            ManufacturerName = NameOf(_source.ManufacturerId);
        }

        ProductChoices.Clear();
        foreach (Product product in _knownProducts
            .Where(p => !p.IsDemoData && !string.IsNullOrWhiteSpace(p.Name))
            .OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            ProductChoices.Add(new ProductChoice(product, _selectedProductIds));
        }
    }

    [RelayCommand]
    private void AddService()
    {
        var row = new TestedServiceRow();
        Services.Add(row);
        SelectedService = row;
    }

    private bool CanRemoveService() => SelectedService is not null;

    [RelayCommand(CanExecute = nameof(CanRemoveService))]
    private void RemoveService()
    {
        if (SelectedService is { } row)
        {
            Services.Remove(row);
            SelectedService = null;
        }
    }

    private bool CanSave() => !IsBusy
        && !string.IsNullOrWhiteSpace(ManufacturerName)
        && !string.IsNullOrWhiteSpace(DetailTitle);

    /// <summary>
    /// Checks the draft and stores it, with any manufacturer or product typed in that the library
    /// does not know yet. A draft with an error is not stored; its problems are listed instead.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task SaveAsync()
    {
        IsBusy = true;
        SaveCommand.NotifyCanExecuteChanged();
        try
        {
            await LoadAsync().ConfigureAwait(true);

            var typing = new List<string>();
            Manufacturer manufacturer = ManufacturerFor(ManufacturerName.Trim(), out bool newManufacturer);
            Product? product = NewProductFor(manufacturer, out bool newProduct);
            TestedSystem draft = await BuildAsync(manufacturer, product, typing).ConfigureAwait(true);

            var problems = new List<ValidationProblem>();
            foreach (string problem in typing)
            {
                problems.Add(ValidationProblem.Error(null, problem));
            }
            problems.AddRange(TestedSystemValidator.Validate(draft, strictForApproval: false));
            ShowProblems(problems);

            if (TestedSystemValidator.HasErrors(problems))
            {
                StatusMessage = "Nothing was saved. Put right what is listed, then save again.";
                return;
            }

            if (newManufacturer)
            {
                await _repository.SaveManufacturerAsync(manufacturer, draft.Scope).ConfigureAwait(true);
            }
            if (newProduct && product is not null)
            {
                await _repository.SaveProductAsync(product, draft.Scope).ConfigureAwait(true);
            }
            await _repository.SaveDraftAsync(draft).ConfigureAwait(true);

            _logger.Info($"Saved draft {draft.Id} revision {draft.Revision} ({Mode}).");
            Saved = true;
            StatusMessage = "Saved " + draft.Id + " as a draft.";
            Closed?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex) when (ex is InvalidOperationException || ex is ArgumentException || ex is System.IO.IOException)
        {
            _logger.Error("The tested detail could not be saved.", ex);
            StatusMessage = "Nothing was saved.";
            await _dialogs.ShowWarningAsync(Title, "The tested detail could not be saved: " + ex.Message).ConfigureAwait(true);
        }
        finally
        {
            IsBusy = false;
            SaveCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>Closes the editor without saving anything more.</summary>
    [RelayCommand]
    private void Cancel() => Closed?.Invoke(this, EventArgs.Empty);

    /// <summary>The draft as the form states it, with an id the library does not hold yet unless this is an edit.</summary>
    private async Task<TestedSystem> BuildAsync(Manufacturer manufacturer, Product? product, List<string> typing)
    {
        TestedSystem? source = _source;
        string id;
        int revision;
        string? supersedes;
        LibraryScope scope;

        switch (Mode)
        {
            case AuthoringMode.Edit:
                id = source!.Id;
                revision = source.Revision;
                supersedes = source.SupersedesId;
                scope = source.Scope;
                break;
            case AuthoringMode.Revise:
                id = LibraryIds.NextRevisionId(source!.Id, NextRevision);
                revision = NextRevision;
                supersedes = source.Id;
                scope = source.Scope == LibraryScope.Global ? LibraryScope.Company : source.Scope;
                break;
            default:
                ISet<string> taken = await TakenIdsAsync().ConfigureAwait(true);
                string preferred = Mode == AuthoringMode.Duplicate
                    ? source!.Id + "-copy"
                    : Slug(manufacturer.Id + " " + (string.IsNullOrWhiteSpace(SystemReference) ? DetailTitle : SystemReference));
                id = LibraryIds.MakeUnique(preferred, taken.Contains);
                revision = 1;
                supersedes = null;
                scope = LibraryScope.Company;
                break;
        }

        var productIds = new List<string>(_selectedProductIds);
        if (product is not null && !productIds.Contains(product.Id, StringComparer.Ordinal))
        {
            productIds.Add(product.Id);
        }

        // A revision or a duplicate is a new system, and the library keys its child rows by their own
        // ids across every system: only an edit keeps the stored ids.
        bool keepIds = Mode == AuthoringMode.Edit;
        var hosts = new List<HostSpec>();
        HostSpec? firstHost = source?.HostSpecs.FirstOrDefault();
        double? thinnest = Millimetres(MinimumThickness, "thinnest host", typing);
        double? thickest = Millimetres(MaximumThickness, "thickest host", typing);
        if (firstHost is not null || HostKind != HostKind.Unknown || HostMaterial != HostMaterialFamily.Unknown
            || thinnest.HasValue || thickest.HasValue || !string.IsNullOrWhiteSpace(FireRating))
        {
            hosts.Add(new HostSpec(
                (keepIds ? firstHost?.Id : null) ?? id + "-host-1",
                HostKind,
                HostMaterial,
                firstHost?.Rigidity ?? RigidityClass.Unstated,
                BoundedSpec.Create(thinnest, thickest),
                Blank(FireRating),
                firstHost?.Notes,
                firstHost?.MaterialFamilyDetail));
        }
        if (source is not null)
        {
            hosts.AddRange(source.HostSpecs.Skip(1).Select((h, index) => keepIds ? h
                : h.WithId(id + "-host-" + (index + 2).ToString(CultureInfo.InvariantCulture))));
        }

        var services = new List<ServiceSpec>();
        for (int index = 0; index < Services.Count; index++)
        {
            ServiceSpec service = Services[index].ToSpec(
                id + "-service-" + (index + 1).ToString(CultureInfo.InvariantCulture), keepIds, out string? problem);
            if (problem is not null)
            {
                typing.Add("Service " + (index + 1).ToString(CultureInfo.InvariantCulture) + ": " + problem);
            }
            services.Add(service);
        }

        var evidence = new List<EvidenceDocument>();
        EvidenceDocument? firstDocument = source?.Evidence.FirstOrDefault();
        if (!string.IsNullOrWhiteSpace(DocumentName) || !string.IsNullOrWhiteSpace(DocumentReference)
            || !string.IsNullOrWhiteSpace(DocumentLocation))
        {
            string location = DocumentLocation.Trim();
            bool isWeb = location.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || location.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            evidence.Add(new EvidenceDocument(
                (keepIds ? firstDocument?.Id : null) ?? id + "-evidence-1",
                DocumentName.Trim(),
                DocumentType,
                Blank(DocumentReference),
                firstDocument?.Revision,
                firstDocument?.IssueDate,
                Blank(IssuingBody),
                isWeb ? location : null,
                firstDocument?.Checksum,
                firstDocument?.PageNumber,
                firstDocument?.DrawingReference,
                isWeb || location.Length == 0 ? null : location,
                firstDocument?.Notes,
                isDemoData: false));
        }
        if (source is not null)
        {
            evidence.AddRange(source.Evidence.Skip(1));
        }

        return new TestedSystem(
            id,
            manufacturer.Id,
            DetailTitle.Trim(),
            EvidenceBasis,
            LifecycleState.Draft,
            revision,
            Blank(SystemReference),
            Blank(Classification),
            source?.DataProvenance ?? DataProvenance.Manual,
            verifiedBy: null,
            productIds,
            hosts,
            services,
            source?.OpeningSpec,
            source?.InstallationRequirements?.Select((r, index) => keepIds ? r
                : r.WithId(id + "-installation-" + (index + 1).ToString(CultureInfo.InvariantCulture))).ToList(),
            evidence,
            verification: null,
            scope,
            source?.ValidFrom,
            source?.ValidTo,
            isMasterLock: false,
            Blank(Notes),
            supersedes);
    }

    /// <summary>Every id the library holds, demo and archived records included, so a new one is never a reuse.</summary>
    private async Task<ISet<string>> TakenIdsAsync()
    {
        var query = new LibraryQuery { IncludeDemoData = true };
        IReadOnlyList<TestedSystem> all = await _repository.GetAllAsync(query).ConfigureAwait(true);
        var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (TestedSystem system in all)
        {
            taken.Add(system.Id);
        }
        return taken;
    }

    /// <summary>The manufacturer named, as the library knows it, or a new one when it does not.</summary>
    private Manufacturer ManufacturerFor(string name, out bool isNew)
    {
        Manufacturer? known = _knownManufacturers.FirstOrDefault(
            m => string.Equals(m.Name?.Trim(), name, StringComparison.OrdinalIgnoreCase));
        if (known is not null)
        {
            isNew = false;
            return known;
        }

        // An edited record keeps its manufacturer when the name shown is the id itself.
        if (_source is not null && string.Equals(_source.ManufacturerId, name, StringComparison.OrdinalIgnoreCase))
        {
            isNew = false;
            return new Manufacturer(_source.ManufacturerId, name, null, null, false);
        }

        isNew = true;
        string id = LibraryIds.MakeUnique(Slug(name), candidate => _knownManufacturers.Any(
            m => string.Equals(m.Id, candidate, StringComparison.OrdinalIgnoreCase)));
        // Never approved here: approving a manufacturer is the project's decision, not the author's.
        return new Manufacturer(id, name, null, null, isApproved: false);
    }

    /// <summary>The product typed in, as the library knows it or new; null when none was typed.</summary>
    private Product? NewProductFor(Manufacturer manufacturer, out bool isNew)
    {
        isNew = false;
        string name = NewProductName.Trim();
        if (name.Length == 0)
        {
            return null;
        }

        Product? known = _knownProducts.FirstOrDefault(
            p => string.Equals(p.Name?.Trim(), name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(p.ManufacturerId, manufacturer.Id, StringComparison.OrdinalIgnoreCase));
        if (known is not null)
        {
            return known;
        }

        isNew = true;
        string id = LibraryIds.MakeUnique(Slug(manufacturer.Id + " " + name), candidate => _knownProducts.Any(
            p => string.Equals(p.Id, candidate, StringComparison.OrdinalIgnoreCase)));
        return new Product(id, manufacturer.Id, name, null, null, null, isExtracted: false);
    }

    private string NameOf(string manufacturerId)
    {
        Manufacturer? known = _knownManufacturers.FirstOrDefault(
            m => string.Equals(m.Id, manufacturerId, StringComparison.OrdinalIgnoreCase));
        return known?.Name ?? manufacturerId ?? string.Empty;
    }

    /// <summary>Puts the stored record's values into the form.</summary>
    private void Fill(TestedSystem source)
    {
        ManufacturerName = source.ManufacturerId ?? string.Empty;
        DetailTitle = Mode == AuthoringMode.Duplicate ? "Copy of " + source.Title : source.Title ?? string.Empty;
        SystemReference = source.SystemReference ?? string.Empty;
        Classification = source.Classification ?? string.Empty;
        EvidenceBasis = source.EvidenceBasis;
        Notes = source.Notes ?? string.Empty;
        _selectedProductIds.AddRange(source.ProductIds);

        if (source.HostSpecs.FirstOrDefault() is { } host)
        {
            HostKind = host.HostKind;
            HostMaterial = host.MaterialFamily;
            MinimumThickness = Format(host.ThicknessMillimetres.Minimum);
            MaximumThickness = Format(host.ThicknessMillimetres.Maximum);
            FireRating = host.RequiredFireRatingText ?? string.Empty;
        }

        foreach (ServiceSpec service in source.ServiceSpecs)
        {
            Services.Add(new TestedServiceRow(service));
        }

        if (source.Evidence.FirstOrDefault() is { } document)
        {
            DocumentName = document.DocumentName ?? string.Empty;
            DocumentType = document.DocumentType;
            DocumentReference = document.DocumentReference ?? string.Empty;
            IssuingBody = document.IssuingBody ?? string.Empty;
            DocumentLocation = document.SourceUrl ?? document.LocalFilePath ?? string.Empty;
        }
    }

    private void ShowProblems(IReadOnlyList<ValidationProblem> problems)
    {
        Problems.Clear();
        foreach (ValidationProblem problem in problems)
        {
            Problems.Add(new ProblemViewModel(problem));
        }
        OnPropertyChanged(nameof(HasProblems));
    }

    private static double? Millimetres(string text, string what, List<string> typing)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        if (double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out double value)
            || double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            return value;
        }

        typing.Add("The " + what + " '" + text.Trim() + "' is not a number of millimetres.");
        return null;
    }

    /// <summary>An id made of the words of <paramref name="text"/>: lower case, joined by hyphens.</summary>
    private static string Slug(string text)
    {
        var slug = new StringBuilder(text.Length);
        bool hyphen = false;
        foreach (char c in text.Trim().ToLowerInvariant())
        {
            if (char.IsLetterOrDigit(c))
            {
                slug.Append(c);
                hyphen = false;
            }
            else if (!hyphen && slug.Length > 0)
            {
                slug.Append('-');
                hyphen = true;
            }
        }

        string id = slug.ToString().TrimEnd('-');
        return id.Length == 0 ? "tested-detail" : id;
    }

    private static string? Blank(string text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    private static string Format(double? value)
        => value.HasValue ? value.Value.ToString("0.###", CultureInfo.CurrentCulture) : string.Empty;

    private static IEnumerable<TEnum> Every<TEnum>()
        where TEnum : struct, Enum
        => (TEnum[])Enum.GetValues(typeof(TEnum));
}
