using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Services;
using BWICCompliance.UI.Services;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// A single material name under review, with what it is and what the working says it means.
/// </summary>
/// <remarks>
/// <para>
/// Names the software already recognises are only offered when
/// <see cref="MapMaterialsViewModel.ShowRecognised"/> is set, so an answer somebody already gave
/// is not silently overwritten.
/// </para>
/// <para>
/// A host is mapped <b>universally</b>: the name stands for one construction wherever it
/// appears. A service is mapped <b>in context</b>, which is what
/// <see cref="ServiceClassificationSettings"/> records.
/// </para>
/// </remarks>
public sealed class MaterialMapRow : INotifyPropertyChanged
{
    private bool _isSelected;
    private HostMaterialFamily _construction;
    private ServiceMaterial _material;
    private bool _notTheServiceMaterial;
    private bool _clearWhatIsRecorded;
    private IReadOnlyList<MeaningChoice>? _meanings;

    public MaterialMapRow(MaterialFinding finding)
    {
        Finding = finding ?? throw new ArgumentNullException(nameof(finding));

        // A name that already carries an answer starts with that answer; a name already ruled
        // out as not the service material starts ruled out.
        if (finding.Standing == MaterialStanding.Mapped)
        {
            // A name that already carries an answer starts with its recorded construction and
            // material.
            _construction = finding.Construction;
            _material = finding.Material;
        }
        else if (finding.Standing == MaterialStanding.NotTheServiceMaterial)
        {
            _notTheServiceMaterial = true;
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>What was found, kept so the answer can be applied without searching again.</summary>
    public MaterialFinding Finding { get; }

    /// <summary>
    /// An empty name is shown as "(no material)" but stays empty in Finding, where it is used for
    /// matching.
    /// </summary>
    public string MaterialName => Finding.MaterialName.Length > 0 ? Finding.MaterialName : "(no material)";

    public string Side => Finding.Side == MaterialSide.Host ? "Host" : "Service";

    /// <summary>Where in the model the name was found, in the reader's own terms.</summary>
    public string Where => Finding.ContextSummary;

    /// <summary>The bounding models that carried it.</summary>
    public string Models => Finding.SourceSummary;

    /// <summary>How many elements carry the name.</summary>
    public int Elements => Finding.Elements;

    /// <summary>
    /// The element ids behind the name, shown in the grid as a preview and used in full by
    /// Ctrl+C, so one name can be traced back to every element that carries it.
    /// </summary>
    public string ElementIds => Finding.ElementSummary;

    /// <summary>
    /// Every element behind the name, one line each, with its data model. Shown in the
    /// tooltip, because the grid cell can only carry a page-worth; matches what Ctrl+C copies.
    /// </summary>
    public string ElementDetail => Finding.ElementDetail;

    /// <summary>Whether there is anything for Ctrl+C to copy.</summary>
    public bool HasElementIds => Finding.HasElementIds;

    /// <summary>
    /// Any standing not listed, TooGeneral among them, reads as "No material".
    /// </summary>
    public string Status => Finding.Standing switch
    {
        MaterialStanding.Recognised => "Recognised",
        MaterialStanding.Incomplete => "Too general",
        MaterialStanding.Unrecognised => "Not recognised",
        MaterialStanding.Mapped => "Mapped",
        MaterialStanding.NotTheServiceMaterial => "Not the material",
        _ => "No material",
    };

    public string Explanation => Finding.Explanation;

    /// <summary>
    /// Whether it <i>can</i> be mapped at all.
    /// </summary>
    public bool CanBeMapped => Finding.CanBeMapped;

    /// <summary>Whether it can be ticked at all: a service always, a host where it is actionable.</summary>
    public bool CanBeAnswered => IsService || CanBeMapped;

    public bool IsHost => Finding.Side == MaterialSide.Host;
    public bool IsService => Finding.Side == MaterialSide.Service;

    /// <summary>Whether the name is ticked, so that it will be recorded when the answers are.</summary>
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Ticking is refused for a row that cannot be answered, so such a row never counts as
            // ticked; unticking is always allowed.
            if (_isSelected == value || (value && !CanBeAnswered))
            {
                return;
            }

            _isSelected = value;
            Raise();
            Raise(nameof(IsReady));
        }
    }

    /// <summary>A host's construction, chosen from what this kind can actually be.</summary>
    public HostMaterialFamily Construction
    {
        get => _construction;
        set
        {
            if (_construction == value)
            {
                return;
            }

            _construction = value;
            Raise();
            Raise(nameof(IsReady));
        }
    }

    /// <summary>A service's material. No answer is formed until one is actually stated.</summary>
    public ServiceMaterial Material
    {
        get => _material;
        set
        {
            if (_material == value)
            {
                return;
            }

            _material = value;

            // Choosing a material is the opposite of ruling the name out.
            if (value != ServiceMaterial.Unknown)
            {
                _notTheServiceMaterial = false;
                _clearWhatIsRecorded = false;
            }

            Raise();
            Raise(nameof(IsNotTheServiceMaterial));
            Raise(nameof(MeaningKey));
            Raise(nameof(IsReady));
        }
    }

    /// <summary>
    /// Whether the name is not what the service material column is for.
    /// </summary>
    /// <remarks>
    /// The same as leaving the material unstated, but a <i>recorded</i> choice: the name
    /// carries nothing to classify.
    /// </remarks>
    public bool IsNotTheServiceMaterial
    {
        get => _notTheServiceMaterial;
        set
        {
            if (_notTheServiceMaterial == value)
            {
                return;
            }

            _notTheServiceMaterial = value;
            // Ruling the name out drops any material and any pending clear. Turning it back off
            // restores neither, so the material stays Unknown.
            if (value)
            {
                _material = ServiceMaterial.Unknown;
                _clearWhatIsRecorded = false;
                Raise(nameof(Material));
                Raise(nameof(IsClearingWhatIsRecorded));
            }

            Raise();
            Raise(nameof(MeaningKey));
            Raise(nameof(IsReady));
        }
    }

    /// <summary>
    /// Built once on first read. Materials depends only on Finding, which never changes for this
    /// row.
    /// </summary>
    public IReadOnlyList<MeaningChoice> Meanings => _meanings ??= MeaningChoice.For(Materials);

    /// <summary>The meaning as chosen on screen: what it <i>means</i>, kept apart from the name and from how it is numbered.</summary>
    public string? MeaningKey
    {
        get
        {
            // Clearing wins over ruling out, which wins over a material. The setters keep the
            // three exclusive, so at most one of them holds at a time.
            if (_clearWhatIsRecorded)
            {
                return MeaningChoice.ClearKey;
            }

            return _notTheServiceMaterial ? MeaningChoice.NotTheServiceKey : MeaningChoice.KeyFor(_material);
        }

        set
        {
            // The flags are settled before the material. For a material key,
            // IsNotTheServiceMaterial is turned off first, then the material is set from the key.
            if (string.Equals(value, MeaningChoice.ClearKey, StringComparison.Ordinal))
            {
                IsClearingWhatIsRecorded = true;
                return;
            }

            IsClearingWhatIsRecorded = false;

            if (string.Equals(value, MeaningChoice.NotTheServiceKey, StringComparison.Ordinal))
            {
                IsNotTheServiceMaterial = true;
                return;
            }

            IsNotTheServiceMaterial = false;
            Material = MeaningChoice.MaterialFor(value);
        }
    }

    /// <summary>
    /// Whether what is recorded for the name will be <i>cleared</i> when its answers are
    /// recorded, leaving it to be decided again.
    /// </summary>
    public bool IsClearingWhatIsRecorded
    {
        get => _clearWhatIsRecorded;
        set
        {
            if (_clearWhatIsRecorded == value)
            {
                return;
            }

            _clearWhatIsRecorded = value;
            // Clearing discards the chosen material and the ruling out, so the row records nothing
            // but the clear.
            if (value)
            {
                _material = ServiceMaterial.Unknown;
                _notTheServiceMaterial = false;
                Raise(nameof(Material));
                Raise(nameof(IsNotTheServiceMaterial));
            }

            Raise();
            Raise(nameof(MeaningKey));
            Raise(nameof(IsReady));
        }
    }

    /// <summary>Whether this ticked row has the answer it needs, and so will be written.</summary>
    public bool IsReady => IsSelected && (IsHost
        ? Construction != HostMaterialFamily.Unknown
        : Material != ServiceMaterial.Unknown || IsNotTheServiceMaterial || IsClearingWhatIsRecorded);

    public IReadOnlyList<EnumChoice> Constructions
    {
        get
        {
            var offered = new List<HostMaterialFamily>(ConstructionTaxonomy.OfferedFor(Finding.HostKind));
            // When the taxonomy offers nothing for this host kind, every construction is offered
            // rather than an empty list.
            if (offered.Count == 0)
            {
                foreach (HostMaterialFamily every in Enum.GetValues(typeof(HostMaterialFamily)))
                {
                    offered.Add(every);
                }
            }

            // Unknown is always in the list, so a chosen construction can be taken back.
            if (!offered.Contains(HostMaterialFamily.Unknown))
            {
                offered.Add(HostMaterialFamily.Unknown);
            }

            return EnumChoice.Sorted(offered, HostMaterialFamily.Unknown);
        }
    }

    public IReadOnlyList<EnumChoice> Materials
    {
        get
        {
            var offered = new List<ServiceMaterial>(ConstructionTaxonomy.OfferedFor(Finding.ServiceType));
            // Same fallback as Constructions: an empty offer means every material is offered.
            if (offered.Count == 0)
            {
                foreach (ServiceMaterial every in Enum.GetValues(typeof(ServiceMaterial)))
                {
                    offered.Add(every);
                }
            }

            if (!offered.Contains(ServiceMaterial.Unknown))
            {
                offered.Add(ServiceMaterial.Unknown);
            }

            return EnumChoice.Sorted(offered, ServiceMaterial.Unknown);
        }
    }

    private void Raise([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

/// <summary>
/// Reviews the material names a project's models carry and records what each one means.
/// </summary>
public sealed class MapMaterialsViewModel : INotifyPropertyChanged
{
    private bool _showRecognised;
    private readonly IDialogService? _dialogs;
    private readonly IMaterialSelectionStore? _selections;
    private readonly IReadOnlyList<MaterialObservation> _observations;
    private readonly ParameterMappingSettings _mappings;
    private readonly ServiceClassificationSettings _classification;
    private readonly Action? _persist;

    public MapMaterialsViewModel(
        IReadOnlyList<MaterialObservation> observations,
        ParameterMappingSettings mappings,
        ServiceClassificationSettings classification,
        IDialogService? dialogs = null,
        IMaterialSelectionStore? selections = null,
        Action? persist = null)
    {
        // A null observation list is treated as empty, while both settings objects are required.
        _observations = observations ?? Array.Empty<MaterialObservation>();
        _mappings = mappings ?? throw new ArgumentNullException(nameof(mappings));
        _classification = classification ?? throw new ArgumentNullException(nameof(classification));
        _dialogs = dialogs;
        _selections = selections;
        _persist = persist;
        All = new List<MaterialMapRow>();
        Rows = new ObservableCollection<MaterialMapRow>();
        // On first load All is empty, so there are no answers to keep.
        Resurvey(preserveAnswers: false);
    }

    /// <summary>A running total of the names recorded across every batch added in this sitting.</summary>
    public int TotalAdded { get; private set; }

    /// <summary>
    /// Records what each ticked name means and keeps the screen open: the names resurvey,
    /// and what could not be applied is reported.
    /// </summary>
    public async Task AddToLibraryAsync()
    {
        // Every ticked row is either ready or unanswered, so both being zero means nothing is
        // ticked. Ticked rows that are unanswered still go on to Apply, which reports them.
        if (ReadyCount == 0 && UnansweredCount == 0)
        {
            if (_dialogs is not null)
            {
                await _dialogs.ShowInfoAsync(
                    "Add to Library",
                    "Nothing is ticked. Tick the names you want to record and choose what each one means.")
                        .ConfigureAwait(true);
            }

            return;
        }

        // The answers are written into the same settings objects the survey reads, and _persist
        // saves them.
        MaterialMapReport report = Apply(_mappings, _classification);

        // A report that changed nothing must leave the saved settings untouched.
        if (report.WroteAnything)
        {
            _persist?.Invoke();
            TotalAdded += report.Added.Count;
        }

        // Resurveying after the write makes recorded names read back with their new standing,
        // while keeping the answers and ticks given so far.
        Resurvey(preserveAnswers: true);
        StatusText = Describe(report);

        if (_dialogs is not null && report.Skipped.Count > 0)
        {
            await _dialogs.ShowInfoAsync("Add to Library", string.Join(
                    Environment.NewLine + Environment.NewLine, report.Skipped))
                        .ConfigureAwait(true);
        }
    }

    /// <summary>
    /// With 3 recorded and 1 skipped, this reads "3 materials recorded, 1 not. Recorded names now
    /// read as Mapped."
    /// </summary>
    private static string Describe(MaterialMapReport report)
    {
        string added = report.Added.Count switch
        {
            0 => "Nothing was recorded",
            1 => "1 material recorded",
            _ => report.Added.Count + " materials recorded",
        };

        if (report.Skipped.Count > 0)
        {
            added = added + ", " + report.Skipped.Count + " not";
        }

        return added + ". Recorded names now read as Mapped.";
    }

    /// <summary>
    /// Rebuilds the candidate set from the model, preserving the reviewer's answers.
    /// </summary>
    /// <param name="preserveAnswers">False on first load; true after Add to Library re-reads the model,
    /// so ticking another batch does not first mean retyping the answers already given.</param>
    /// <remarks>
    /// <see cref="SelectedRow"/> is looked up by name afterwards and allowed to fall away when
    /// the name is no longer there.
    /// </remarks>
    private void Resurvey(bool preserveAnswers)
    {
        // The selected row's key is taken before All is cleared, because the row object itself is
        // discarded by the rebuild.
        string? keep = SelectedRow is null
            ? null
            : Key(SelectedRow.Finding.Side, SelectedRow.Finding.MaterialName);

        // Keys are compared ignoring case, so names differing only in case share one entry and the
        // later row's answers win. A key reads like "Host|Brick".
        var kept = new Dictionary<string, MaterialMapRow>(StringComparer.OrdinalIgnoreCase);
        if (preserveAnswers)
        {
            foreach (MaterialMapRow row in All)
            {
                kept[Key(row.Finding.Side, row.Finding.MaterialName)] = row;
            }
        }

        All.Clear();
        foreach (MaterialFinding finding in MaterialSurvey.Summarise(_observations, _mappings, _classification))
        {
            var row = new MaterialMapRow(finding);
            // Answers carry over only to a row that can still be answered. The on-screen answers
            // replace whatever the new finding was seeded with, including an answer it just read
            // back as Mapped.
            if (kept.TryGetValue(Key(finding.Side, finding.MaterialName), out MaterialMapRow? previous)
                && previous is not null && row.CanBeAnswered)
            {
                // Material goes before the two flags, because setting either flag to true resets
                // Material to Unknown. The earlier row kept the three choices exclusive, so no
                // flag that is true here wipes a material being carried over.
                row.Construction = previous.Construction;
                row.Material = previous.Material;
                row.IsNotTheServiceMaterial = previous.IsNotTheServiceMaterial;
                row.IsClearingWhatIsRecorded = previous.IsClearingWhatIsRecorded;
                // The tick is restored last, once the answers are in place, so IsReady is raised
                // against the finished row.
                row.IsSelected = previous.IsSelected;
            }

            // A tick or an answer given in the grid changes the window's counts.
            row.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(MaterialMapRow.IsReady))
                {
                    RaiseCounts();
                }
            };
            All.Add(row);
        }

        // Reselect runs before Refresh. SelectedRow is looked up in All, so it can point at a row
        // the filter then hides.
        Reselect(keep);
        Refresh();
        RaiseCounts();
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Every row the survey produced, decided or not.</summary>
    public List<MaterialMapRow> All { get; }

    /// <summary>The rows currently on show.</summary>
    public ObservableCollection<MaterialMapRow> Rows { get; }

    /// <summary>Whether names the software already recognises are on show alongside the rest.</summary>
    public bool ShowRecognised
    {
        get => _showRecognised;
        set
        {
            if (_showRecognised == value)
            {
                return;
            }

            _showRecognised = value;
            Raise();
            // Rows hidden by the filter keep their ticks and answers, and they are still counted
            // and applied.
            Refresh();
        }
    }

    /// <summary>A one-line account of the survey, shown above the table.</summary>
    public string Summary
    {
        get
        {
            // "incomplete" counts rows that can be mapped. "general" counts TooGeneral rows that
            // cannot be mapped.
            int incomplete = 0;
            int general = 0;
            foreach (MaterialMapRow row in All)
            {
                if (row.CanBeMapped)
                {
                    incomplete++;
                }
                else if (row.Finding.Standing == MaterialStanding.TooGeneral)
                {
                    general++;
                }
            }

            // With 12 names, 1 mappable and 2 too general, this reads "12 material names found. 1
            // name the software cannot read fully, and 2 element groups with no material at all,
            // which only the model can fix."
            string text = Count(All.Count, "material name")
                + " found. " + Count(incomplete, "name") + " the software cannot read fully";
            if (general > 0)
            {
                text += ", and " + Count(general, "element group") + " with no material at all, which only the model can fix";
            }
            return text + ".";
        }
    }

    /// <summary>How many rows carry a complete answer.</summary>
    public int ReadyCount
    {
        get
        {
            int ready = 0;
            foreach (MaterialMapRow row in All)
            {
                if (row.IsReady)
                {
                    ready++;
                }
            }

            return ready;
        }
    }

    /// <summary>How many rows are ticked but still lack something to record.</summary>
    public int UnansweredCount
    {
        get
        {
            int unanswered = 0;
            foreach (MaterialMapRow row in All)
            {
                if (row.IsSelected && !row.IsReady)
                {
                    unanswered++;
                }
            }

            return unanswered;
        }
    }

    /// <summary>
    /// Ticks the hosts and services that are currently <i>shown</i> and can be answered.
    /// </summary>
    public void SelectAllShown()
    {
        // Only rows currently shown are ticked. Hidden rows keep whatever tick they had.
        foreach (MaterialMapRow row in Rows)
        {
            if (row.CanBeAnswered)
            {
                row.IsSelected = true;
            }
        }

        Raise(nameof(ReadyCount));
        Raise(nameof(UnansweredCount));
    }

    /// <summary>Clears the ticks on every row, shown or not, so one name's answer cannot be applied to another by mistake.</summary>
    public void ClearSelection()
    {
        // Walks All rather than Rows, so hidden ticks go too.
        foreach (MaterialMapRow row in All)
        {
            row.IsSelected = false;
        }

        Raise(nameof(ReadyCount));
        Raise(nameof(UnansweredCount));
    }

    /// <summary>Gives every ticked <i>host</i> the same construction, as though it had been chosen for each name in turn.</summary>
    public int SetTickedHosts(HostMaterialFamily construction)
    {
        int applied = 0;
        foreach (MaterialMapRow row in All)
        {
            // The count covers rows actually changed. For example, 3 ticked hosts with 1 already
            // on that construction returns 2.
            if (row.IsSelected && row.IsHost && row.Construction != construction)
            {
                row.Construction = construction;
                applied++;
            }
        }

        Raise(nameof(ReadyCount));
        Raise(nameof(UnansweredCount));
        return applied;
    }

    /// <summary>Gives every ticked <i>service</i> the same material.</summary>
    /// <remarks>
    /// Nothing is written unless the set is then added to the library.
    /// </remarks>
    public int SetTickedServices(ServiceMaterial material)
    {
        int applied = 0;
        foreach (MaterialMapRow row in All)
        {
            // A real material also cancels a row's ruling out or pending clear through the
            // Material setter.
            if (row.IsSelected && row.IsService && row.Material != material)
            {
                row.Material = material;
                applied++;
            }
        }

        Raise(nameof(ReadyCount));
        Raise(nameof(UnansweredCount));
        return applied;
    }

    /// <summary>Every construction, so the host-wide action can offer one this particular selection had not used.</summary>
    public IReadOnlyList<EnumChoice> AllConstructions
        => EnumChoice.Sorted(Every<HostMaterialFamily>(), HostMaterialFamily.Unknown);

    public IReadOnlyList<EnumChoice> AllMaterials
        => EnumChoice.Sorted(Every<ServiceMaterial>(), ServiceMaterial.Unknown);

    /// <summary>How many of the ticked names are hosts.</summary>
    public int TickedHosts => Count(row => row.IsHost);

    /// <summary>How many of the ticked names are services.</summary>
    public int TickedServices => Count(row => row.IsService);

    /// <summary>
    /// Counts ticked rows only, across All, including rows the filter hides.
    /// </summary>
    private int Count(Func<MaterialMapRow, bool> predicate)
    {
        int count = 0;
        foreach (MaterialMapRow row in All)
        {
            if (row.IsSelected && predicate(row))
            {
                count++;
            }
        }

        return count;
    }

    private static IEnumerable<TEnum> Every<TEnum>() where TEnum : struct, Enum
    {
        foreach (object value in Enum.GetValues(typeof(TEnum)))
        {
            yield return (TEnum)value;
        }
    }

    /// <summary>
    /// Whether saving and loading a selection can be offered at all.
    /// </summary>
    public bool CanUseFiles => _dialogs is not null && _selections is not null;

    /// <summary>The name under review, so its element ids can be copied.</summary>
    public MaterialMapRow? SelectedRow
    {
        get => _selectedRow;
        set
        {
            // Rows are compared by reference, since two rows may carry equal findings.
            if (ReferenceEquals(_selectedRow, value))
            {
                return;
            }

            _selectedRow = value;
            Raise();
            Raise(nameof(CanCopyElementIds));
        }
    }

    /// <summary>Whether there are any element ids to copy.</summary>
    public bool CanCopyElementIds => SelectedRow?.HasElementIds ?? false;

    private MaterialMapRow? _selectedRow;
    private string _statusText = string.Empty;

    /// <summary>
    /// Copies the element ids behind the selected name to the clipboard.
    /// </summary>
    /// <param name="toClipboard">Writes the text; injected so the view model stays free of WPF. Returns <c>false</c> when the clipboard could not be written.</param>
    /// <remarks>
    /// The result is named in <see cref="StatusText"/> either way, because the host shows no
    /// dialog for it; and when the clipboard is busy the ids are repeated in full alongside
    /// the failure.
    /// </remarks>
    public void CopyElementIds(Func<string, bool>? toClipboard)
    {
        // With no row selected, the finding passed is null.
        ElementIdCopy copy = ElementIdCopy.Of(SelectedRow?.Finding);
        if (!copy.HasAnything)
        {
            StatusText = copy.Message;
            return;
        }

        // A missing delegate counts as a failed write, and the ids are then put in the status text
        // so they are not lost.
        bool wrote = toClipboard is not null && toClipboard(copy.Text);
        StatusText = wrote
            ? copy.Message
            : "The clipboard could not be written to. The ids are: " + copy.Text;
    }

    /// <summary>The result of the last load or save, or the last batch applied, so a message that cannot take a dialog is still seen.</summary>
    public string StatusText
    {
        get => _statusText;
        private set
        {
            if (_statusText == value)
            {
                return;
            }

            // A null value is stored as empty, so StatusText never returns null.
            _statusText = value ?? string.Empty;
            Raise();
        }
    }

    /// <summary>Saves what has been answered, so choosing can be stopped and carried on with later.</summary>
    public async Task SaveSelectionAsync()
    {
        if (_dialogs is null || _selections is null)
        {
            return;
        }

        // The answers are captured before a file is picked, so an empty selection is refused
        // without showing the save dialog.
        MaterialSelectionFile selection = Capture();
        if (selection.Entries.Count == 0)
        {
            await _dialogs.ShowInfoAsync(
                "Save selection",
                "Nothing has been answered yet, so there is nothing to save."
                    + " Choose what a name means in the last column first.").ConfigureAwait(true);
            return;
        }

        string? path = await _dialogs.PickSaveFileAsync(
            "Save the material answers", "BWIC material selection (*.json)|*.json", "material-selection.json")
                .ConfigureAwait(true);
        // A cancelled or blank pick ends here without changing the status.
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        try
        {
            _selections.Write(path!, selection);
            StatusText = selection.Entries.Count == 1
                ? "Saved 1 answer."
                : "Saved " + selection.Entries.Count + " answers.";
        }
        catch (IOException ex)
        {
            await _dialogs.ShowInfoAsync("Save selection", "The file could not be written: " + ex.Message)
                .ConfigureAwait(true);
        }
    }

    /// <summary>Loads a saved selection back in and applies whatever the rows in front of it allow.</summary>
    public async Task LoadSelectionAsync()
    {
        if (_dialogs is null || _selections is null)
        {
            return;
        }

        string? path = await _dialogs.PickOpenFileAsync("Load material answers", "BWIC material selection (*.json)|*.json")
            .ConfigureAwait(true);
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        // A file that cannot be read leaves every row untouched.
        MaterialSelectionFile? selection = _selections.Read(path!);
        if (selection is null)
        {
            await _dialogs.ShowInfoAsync(
                "Load selection", "That file could not be read as a saved selection. Nothing was changed.")
                    .ConfigureAwait(true);
            return;
        }

        MaterialSelectionMatch match = Load(selection);
        StatusText = match.Describe();

        // The dialog appears only for a refusal or for answers with no row in this model.
        // Otherwise the status line alone reports the load.
        if (match.Refusal is not null || match.NotInThisModel.Count > 0)
        {
            await _dialogs.ShowInfoAsync("Load selection", match.Describe()).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Captures every named row - hosts and services alike - with its name, so the selection
    /// can be applied to a model the names alone identify.
    /// </summary>
    public MaterialSelectionFile Capture()
    {
        var answers = new List<MaterialAnswer>();
        foreach (MaterialMapRow row in All)
        {
            // A nameless row cannot be matched back by name when the selection is loaded, so it is
            // left out.
            if (row.Finding.MaterialName.Length == 0)
            {
                continue;
            }

            answers.Add(new MaterialAnswer(
                row.Finding.MaterialName, row.Finding.Side,
                row.Construction, row.Material, row.IsNotTheServiceMaterial));
        }

        return MaterialSelection.Capture(answers);
    }

    /// <summary>Applies a saved selection to whatever rows the model produced, ticking each row it answers.</summary>
    public MaterialSelectionMatch Load(MaterialSelectionFile file)
    {
        // Holds every named row in All, not only those on show.
        var shown = new List<(string Name, MaterialSide Side)>();
        foreach (MaterialMapRow row in All)
        {
            if (row.Finding.MaterialName.Length > 0)
            {
                shown.Add((row.Finding.MaterialName, row.Finding.Side));
            }
        }

        MaterialSelectionMatch match = MaterialSelection.Match(file, shown);

        foreach (MaterialAnswer answer in match.Applies)
        {
            foreach (MaterialMapRow row in All)
            {
                // Matching ignores case, as the resurvey keys do. Every row with this side and
                // name takes the answer, not just the first.
                if (row.Finding.Side != answer.Side
                    || !string.Equals(row.Finding.MaterialName, answer.MaterialName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // A host takes only the construction. A service is either ruled out or given the
                // material.
                if (row.IsHost)
                {
                    row.Construction = answer.Construction;
                }
                else if (answer.NotTheServiceMaterial)
                {
                    row.IsNotTheServiceMaterial = true;
                }
                else
                {
                    row.Material = answer.Material;
                }

                // Only answerable rows are ticked, matching what the IsSelected setter would allow
                // anyway.
                if (row.CanBeAnswered)
                {
                    row.IsSelected = true;
                }
            }
        }

        RaiseCounts();
        return match;
    }

    /// <summary>
    /// Records every selected, decided name and leaves everything else alone.
    /// </summary>
    /// <remarks>
    /// Only <i>selected</i> rows are applied. A selected row with nothing chosen is reported
    /// rather than skipped in silence, so that it reads as an omission rather than as work done.
    /// </remarks>
    public MaterialMapReport Apply(
        ParameterMappingSettings mappings,
        ServiceClassificationSettings classification)
    {
        // The settings are arguments, so the answers can be applied to settings other than the
        // ones this view model was given.
        if (mappings is null) throw new ArgumentNullException(nameof(mappings));
        if (classification is null) throw new ArgumentNullException(nameof(classification));

        var added = new List<string>();
        var skipped = new List<string>();

        foreach (MaterialMapRow row in All)
        {
            if (!row.IsSelected)
            {
                continue;
            }

            // A ticked row with no answer is reported here rather than written.
            if (!row.IsReady)
            {
                skipped.Add("'" + row.MaterialName + "' was ticked but nothing was chosen for it.");
                continue;
            }

            MaterialMapping.Outcome outcome;
            string message;

            if (row.IsHost)
            {
                (outcome, message) = MaterialMapping.MapHost(
                    mappings, row.Finding.MaterialName, row.Construction);
            }
            else if (row.IsClearingWhatIsRecorded)
            {
                (outcome, message) = MaterialMapping.ForgetService(classification, row.Finding.MaterialName);
            }
            else if (row.IsNotTheServiceMaterial)
            {
                (outcome, message) = MaterialMapping.IgnoreService(
                    classification, row.Finding.MaterialName, row.Finding.Contexts);
            }
            else
            {
                (outcome, message) = MaterialMapping.MapService(
                    classification, row.Finding.MaterialName, row.Material,
                    row.Finding.ServiceType);
            }

            // Added, Reviewed and Recorded count as recorded. Every other outcome is reported with
            // its message.
            switch (outcome)
            {
                case MaterialMapping.Outcome.Added:
                case MaterialMapping.Outcome.Reviewed:
                case MaterialMapping.Outcome.Recorded:
                    added.Add(message);
                    break;

                default:
                    skipped.Add(message);
                    break;
            }
        }

        return new MaterialMapReport(added, skipped);
    }

    /// <summary>
    /// A null name becomes empty, giving keys such as "Service|" for a nameless row.
    /// </summary>
    private static string Key(MaterialSide side, string name)
        => side.ToString() + "|" + (name ?? string.Empty);

    private void Reselect(string? key)
    {
        if (key is null)
        {
            return;
        }

        foreach (MaterialMapRow row in All)
        {
            if (string.Equals(
                    Key(row.Finding.Side, row.Finding.MaterialName), key, StringComparison.OrdinalIgnoreCase))
            {
                SelectedRow = row;
                return;
            }
        }

        // When the name is gone, the selection falls away instead of pointing at a discarded row.
        SelectedRow = null;
    }

    /// <summary>
    /// Shows a name when it is <i>actionable</i>, not only when it is wholly unknown.
    /// </summary>
    /// <remarks>
    /// A row is shown when it can be mapped, when it carries no material, or when it already
    /// carries a recorded answer, so that answer can be reviewed and corrected;
    /// <see cref="ShowRecognised"/> brings every other row back as well.
    /// </remarks>
    private void Refresh()
    {
        Rows.Clear();
        foreach (MaterialMapRow row in All)
        {
            // Mapped and ruled-out rows stay on show so their recorded answers can be corrected.
            if (_showRecognised || row.CanBeMapped
                || row.Finding.Standing == MaterialStanding.TooGeneral
                || row.Finding.Standing == MaterialStanding.Mapped
                || row.Finding.Standing == MaterialStanding.NotTheServiceMaterial)
            {
                Rows.Add(row);
            }
        }

        Raise(nameof(Rows));
        // Summary is computed from All and is raised after every rebuild.
        Raise(nameof(Summary));
    }

    /// <summary>
    /// Invariant culture keeps the digits the same everywhere. Count(1, "name") gives "1 name" and
    /// Count(0, "name") gives "0 names".
    /// </summary>
    private static string Count(int howMany, string noun)
        => howMany.ToString(CultureInfo.InvariantCulture) + " " + noun + (howMany == 1 ? "" : "s");

    /// <summary>Announces the four counts the window shows, after the ticks or answers have changed.</summary>
    private void RaiseCounts()
    {
        Raise(nameof(ReadyCount));
        Raise(nameof(UnansweredCount));
        Raise(nameof(TickedHosts));
        Raise(nameof(TickedServices));
    }

    private void Raise([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
