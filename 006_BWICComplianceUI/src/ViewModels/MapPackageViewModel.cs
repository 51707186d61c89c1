using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.UI.Services;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// Maps openings from a survey that has already run to packages. The rows only copy what the survey captured,
/// so opening the dialogue does not read the model again. Everything that reaches the model passes through
/// <see cref="IPackageParameterBinder"/> and <see cref="IPackageWriter"/>.
/// </summary>
public sealed class MapPackageViewModel : INotifyPropertyChanged
{
  /// <summary>
  /// Sentinel meaning no level filter. It is always the first entry in Levels.
  /// </summary>
  public const string AllLevels = "All levels";

  private readonly PackageMappingSettings _settings;
  private readonly IReadOnlyList<ScannedOpening> _scanned;
  private readonly IPackageWriter _writer;
  private readonly IPackageParameterBinder _binder;
  private readonly IElementSelector _selector;
  private readonly IDialogService _dialogs;
  private readonly Action _persist;

  private string _search = string.Empty;
  private string _levelFilter = AllLevels;
  private string _packageName = string.Empty;
  private string _statusText = string.Empty;
  private bool _busy;

  public MapPackageViewModel(IReadOnlyList<ScannedOpening> scanned, PackageMappingSettings settings,
    IPackageWriter? writer = null, IPackageParameterBinder? binder = null,
    IElementSelector? selector = null, IDialogService? dialogs = null, Action? persist = null)
  {
    _scanned = scanned ?? Array.Empty<ScannedOpening>();
    _settings = settings ?? throw new ArgumentNullException(nameof(settings));
    // Each of these may be null. The members that use them check first, so a missing writer turns
    // off writing, a missing selector turns off Show in model, and a missing persist callback
    // means saving does nothing.
    _writer = writer!;
    _binder = binder!;
    _selector = selector!;
    _dialogs = dialogs!;
    _persist = persist!;

    All = new List<PackageRow>();
    Rows = new ObservableCollection<PackageRow>();
    Mappings = new ObservableCollection<PackageSummaryRow>();
    Levels = new ObservableCollection<string>();
    KnownPackages = new ObservableCollection<string>();

    // Rebuild must run first, because MappedCount and All.Count read the rows it fills and both
    // are zero until then.
    Rebuild();
    StatusText = MappedCount == 0
      ? "No opening has a package yet."
      : $"{MappedCount} of {All.Count} openings already have a package, from this project's saved mappings.";
  }

  public event PropertyChangedEventHandler? PropertyChanged;

  /// <summary>Every row, in the order the survey produced them. Rows hold selection state, which is carried over
  /// when the list is rebuilt.</summary>
  public List<PackageRow> All { get; }

  public ObservableCollection<PackageRow> Rows { get; }

  public ObservableCollection<PackageSummaryRow> Mappings { get; }

  public ObservableCollection<string> Levels { get; }

  /// <summary>Remembered packages, offered as combo choices. A person can still type a new name; this only saves
  /// retyping one that already exists.</summary>
  public ObservableCollection<string> KnownPackages { get; }

  public string Search
  {
    get => _search;
    set
    {
      if (_search != value)
      {
        _search = value ?? string.Empty;
        Raise();
        Filter();
      }
    }
  }

  public string LevelFilter
  {
    get => _levelFilter;
    set
    {
      if (_levelFilter != value)
      {
        // A blank or null level means no level filter.
        _levelFilter = string.IsNullOrWhiteSpace(value) ? AllLevels : value;
        Raise();
        Filter();
      }
    }
  }

  public string PackageName
  {
    get => _packageName;
    set
    {
      if (_packageName != value)
      {
        _packageName = value ?? string.Empty;
        Raise();
        Raise(nameof(CanAssign));
      }
    }
  }

  public string StatusText
  {
    get => _statusText;
    private set
    {
      if (_statusText != value)
      {
        _statusText = value ?? string.Empty;
        Raise();
      }
    }
  }

  public bool IsBusy
  {
    get => _busy;
    private set
    {
      if (_busy != value)
      {
        _busy = value;
        Raise();
        Raise(nameof(CanAssign));
        Raise(nameof(CanWrite));
        Raise(nameof(CanShowInModel));
      }
    }
  }

  public int SelectedCount
  {
    get
    {
      var count = 0;
      // Counts over All, not Rows, so rows hidden by the filter still count. Assign applies to
      // them as well.
      foreach (var row in All)
      {
        if (row.IsSelected)
        {
          count++;
        }
      }
      return count;
    }
  }

  public int MappedCount
  {
    get
    {
      var count = 0;
      foreach (var row in All)
      {
        if (row.IsMapped)
        {
          count++;
        }
      }
      return count;
    }
  }

  public string SelectedText => SelectedCount == 1 ? "1 opening selected" : SelectedCount + " openings selected";

  public string CoverageText
    => $"{Rows.Count} of {All.Count} openings shown · {SelectedCount} selected · {MappedCount} mapped";

  public bool CanAssign => !IsBusy && SelectedCount > 0 && PackageNames.IsUsable(PackageName, out _);

  /// <summary>
  /// Writing needs at least one mapped row. Selection does not matter here.
  /// </summary>
  public bool CanWrite => !IsBusy && _writer is not null && MappedCount > 0;

  /// <summary>The mapped-packages table is empty until something has been assigned, so the dialogue leads with a
  /// plain prompt instead of an empty grid.</summary>
  public bool HasMappings => Mappings.Count > 0;

  /// <summary>
  /// The inverse of HasMappings, kept separate so each panel can bind its visibility directly.
  /// </summary>
  public bool ShowsNoPackages => Mappings.Count == 0;

  public string NoPackagesText
    => "No package has been assigned yet. Tick openings above, type or pick a team on the right, and press Assign Package.";

  public bool CanShowInModel => !IsBusy && _selector is not null;

  /// <summary>The name that will be created on the openings when the model is written.</summary>
  public string ParameterName => _settings.ParameterName;

  public void Assign()
  {
    if (!CanAssign)
    {
      return;
    }

    var package = PackageNames.Existing(PackageName, _settings.KnownPackages());
    var assigned = 0;
    // Iterates All, so selected rows that the current filter hides are assigned too.
    foreach (var row in All)
    {
      if (!row.IsSelected)
      {
        continue;
      }
      _settings.Assign(row.OpeningId, package, row.FamilyName, row.TypeName);
      assigned++;
    }

    // Rebuild reads the settings through PackageSurvey.Summarise, so it must follow the assignment
    // for the rows to show the new package.
    var saved = Save();
    Rebuild();
    if (!saved)
    {
      return;
    }
    StatusText = $"{(assigned == 1 ? "1 opening" : assigned + " openings")} assigned to {package}. Nothing in the model has changed yet.";
  }

  public void RemoveSelected()
  {
    var removed = 0;
    foreach (var row in All)
    {
      // The && means Remove runs only for selected rows. Its result counts only the rows that
      // actually had a mapping.
      if (row.IsSelected && _settings.Remove(row.OpeningId))
      {
        removed++;
      }
    }

    // Nothing changed, so there is nothing to save or rebuild.
    if (removed == 0)
    {
      StatusText = "None of the selected openings had a package.";
      return;
    }

    var saved = Save();
    Rebuild();
    if (!saved)
    {
      return;
    }
    StatusText = $"{(removed == 1 ? "1 opening is" : removed + " openings are")} no longer mapped. Any value already written into the model is left where it is.";
  }

  public void SelectAll() => SetAll(true);

  public void ClearSelection() => SetAll(false);

  /// <summary>Sets the selection of the given rows.</summary>
  public void SetSelection(IEnumerable<PackageRow> rows, bool selected)
  {
    if (rows is null)
    {
      return;
    }

    foreach (var row in rows)
    {
      row.IsSelected = selected;
    }
    SelectionChanged();
  }

  /// <summary>Shows only the openings mapped to one package. The level filter is reset too, because a package can
  /// span levels.</summary>
  public void FilterToPackage(PackageSummaryRow? summary)
  {
    if (summary is null || summary.Package.Length == 0)
    {
      return;
    }
    // Each setter runs Filter. Resetting the level first means the count reported below reflects
    // the package search alone.
    LevelFilter = AllLevels;
    Search = summary.Package;
    StatusText = $"Showing the {Rows.Count} opening(s) mapped to {summary.Package}. Clear the search box to see them all again.";
  }

  /// <summary>Selects the opening in the model and brings it into view. A row without an element reference says
  /// so instead of doing nothing.</summary>
  public async Task ShowInModelAsync(PackageRow? row)
  {
    if (_selector is null || row is null)
    {
      return;
    }
    if (row.Reference is null)
    {
      StatusText = "That row does not carry an element reference, so there is nothing to show.";
      return;
    }

    IsBusy = true;
    try
    {
      var outcome = await _selector.ShowAsync(row.Reference!);
      // An empty message from the selector falls back to a description built from the row.
      StatusText = outcome.Message.Length > 0 ? outcome.Message : $"Showing {Describe(row)} in the model.";
    }
    catch (InvalidOperationException error)
    {
      StatusText = $"The opening could not be shown: {error.Message}";
    }
    finally
    {
      IsBusy = false;
    }
  }

  private static string Describe(PackageRow row)
  {
    if (row.Mark.Length > 0)
    {
      return row.FamilyName + " · " + row.Mark;
    }
    // Prefers the mark, then family with element id, then the bare id. For example, family "Door"
    // with no mark and id 12345 gives "Door · 12345".
    return row.FamilyName.Length > 0 ? row.FamilyName + " · " + row.ElementId
      : row.ElementId.ToString(CultureInfo.InvariantCulture);
  }

  /// <summary>
  /// Writes the mapped packages into the model, after an explicit confirmation.
  /// <para>
  /// The package parameter is checked, and created if needed, before the model is read, so the plan is built
  /// against openings that can take the value.
  /// </para>
  /// </summary>
  public async Task WriteToFileAsync()
  {
    if (!CanWrite || _writer is null)
    {
      return;
    }

    // Busy turns off Assign, Write and Show in model for the whole run. The finally clears it on
    // every early return as well.
    IsBusy = true;
    try
    {
      // Continuations stay on the captured context because they set bound properties.
      if (!await EnsureParameterAsync().ConfigureAwait(true))
      {
        return;
      }

      StatusText = "Reading the model…";
      // Only mapped rows that carry an element reference are read. A mapped row without one is
      // never written.
      var instances = await _writer.ReadAsync(MappedOpenings(), _settings.ParameterName);
      var plan = PackageWritePlanner.Plan(instances, _settings);

      if (!plan.HasWork)
      {
        StatusText = plan.Describe();
        if (_dialogs is not null)
        {
          await _dialogs.ShowInfoAsync("Write to File", plan.Describe()).ConfigureAwait(true);
        }
        return;
      }

      // With no dialog service the write goes ahead without a confirmation step. Creating the
      // parameter is different: EnsureParameterAsync stops there instead.
      if (_dialogs is not null)
      {
        var confirmed = await _dialogs.ConfirmAsync("Write to File", plan.Describe(),
          acceptText: "Write to File", cancelText: "Cancel");
        if (!confirmed)
        {
          StatusText = "Nothing was written.";
          return;
        }
      }

      StatusText = "Writing…";
      var report = await _writer.WriteAsync(plan);
      StatusText = report.Headline;

      if (_dialogs is not null)
      {
        await _dialogs.ShowInfoAsync("Write to File", report.Describe()).ConfigureAwait(true);
      }
    }
    finally
    {
      IsBusy = false;
    }
  }

  /// <summary>
  /// Brings the package parameter to a state the write can use. Returns whether to go on.
  /// <para>
  /// A project that already has the parameter stays silent. One that does not is asked before anything changes.
  /// </para>
  /// </summary>
  private async Task<bool> EnsureParameterAsync()
  {
    // With no binder the parameter check is skipped and the write proceeds on whatever the model
    // already has.
    if (_binder is null)
    {
      return true;
    }

    var openings = MappedOpenings();
    StatusText = "Checking the package parameter…";
    var state = await _binder.InspectAsync(_settings.ParameterName, openings);

    if (state.IsReadyToWrite)
    {
      return true;
    }

    if (!state.CanBeCreated)
    {
      StatusText = state.Describe();
      if (_dialogs is not null)
      {
        await _dialogs.ShowInfoAsync("Package parameter", state.Describe()).ConfigureAwait(true);
      }
      return false;
    }

    // Creating or extending the parameter changes the model, so without a way to ask, it is
    // refused rather than done silently.
    if (_dialogs is null)
    {
      return false;
    }

    var confirmed = await _dialogs.ConfirmAsync("Package parameter", state.Describe(),
      acceptText: state.IsBound ? "Extend it" : "Create it", cancelText: "Cancel");
    if (!confirmed)
    {
      StatusText = "Nothing was written. The package parameter was not created.";
      return false;
    }

    StatusText = "Creating the package parameter…";
    var outcome = await _binder.BindAsync(_settings.ParameterName, openings);
    StatusText = outcome.Message;
    if (!outcome.Succeeded)
    {
      // _dialogs is known to be non-null here because of the earlier return.
      await _dialogs.ShowInfoAsync("Package parameter", outcome.Message).ConfigureAwait(true);
      return false;
    }

    return true;
  }

  private IReadOnlyList<Core.Model.Values.ElementRef> MappedOpenings()
  {
    var refs = new List<Core.Model.Values.ElementRef>();
    foreach (var row in All)
    {
      if (row.IsMapped && row.Reference is not null)
      {
        refs.Add(row.Reference!);
      }
    }
    return refs;
  }

  /// <summary>Re-evaluates the search and level filter over all rows without losing what the user selected, which
  /// is held on each row.</summary>
  public void Filter()
  {
    Rows.Clear();
    var search = (Search ?? string.Empty).Trim();
    // The sentinel becomes an empty level, which is what Matches is passed when the level filter
    // is off.
    var level = LevelFilter == AllLevels ? string.Empty : LevelFilter;

    foreach (var row in All)
    {
      if (row.Matches(search, level))
      {
        Rows.Add(row);
      }
    }

    Raise(nameof(Rows));
    // CoverageText depends on Rows.Count, which has just changed.
    Raise(nameof(CoverageText));
  }

  public void SelectionChanged()
  {
    Raise(nameof(SelectedCount));
    Raise(nameof(SelectedText));
    Raise(nameof(CoverageText));
    Raise(nameof(CanAssign));
  }

  private void SetAll(bool selected)
  {
    // Selecting touches only the visible rows. Clearing touches every row, so selections hidden by
    // the filter are cleared too.
    foreach (var row in selected ? (IEnumerable<PackageRow>)Rows : All)
    {
      row.IsSelected = selected;
    }
    SelectionChanged();
  }

  /// <summary>Writes the mapping back through the host's persistence. If that fails, the mapping still exists in
  /// memory, the status says so and this returns false.</summary>
  private bool Save()
  {
    try
    {
      _persist?.Invoke();
      return true;
    }
    catch (Exception error) when (error is InvalidOperationException or ArgumentException)
    {
      StatusText = $"The mappings could not be saved: {error.Message}";
      return false;
    }
  }

  private void Rebuild()
  {
    // Rows are recreated below, so selection is carried by OpeningId. An id that the new survey
    // summary no longer contains loses its selection.
    var selected = new HashSet<string>(System.StringComparer.Ordinal);
    foreach (var row in All)
    {
      if (row.IsSelected)
      {
        selected.Add(row.OpeningId);
      }
    }

    var built = PackageSurvey.Summarise(_scanned, _settings);

    All.Clear();
    var levelSet = new System.Collections.Generic.SortedSet<string>(PackageNames.Comparer);
    // Counts use PackageNames.Comparer, so names that comparer treats as equal are counted as one
    // package line.
    var counts = new Dictionary<string, int>(PackageNames.Comparer);
    foreach (var row in built)
    {
      All.Add(new PackageRow(row) { IsSelected = selected.Contains(row.OpeningId) });
      levelSet.Add(row.LevelText);
      if (row.IsMapped)
      {
        // TryGetValue leaves existing at 0 for a new key. Three mapped rows with the same package
        // give a count of 3.
        counts.TryGetValue(row.Package, out var existing);
        counts[row.Package] = existing + 1;
      }
    }

    var summaries = new List<PackageSummaryRow>(counts.Count);
    foreach (var entry in counts)
    {
      summaries.Add(new PackageSummaryRow(entry.Key, entry.Value));
    }
    summaries.Sort((a, b) => PackageNames.Comparer.Compare(a.Package, b.Package));

    Mappings.Clear();
    foreach (var summary in summaries)
    {
      Mappings.Add(summary);
    }

    // The backing field is set directly. Going through the setter would run Filter before the rows
    // and levels are complete, and Filter runs once at the end anyway.
    var previous = LevelFilter;
    Levels.Clear();
    Levels.Add(AllLevels);
    foreach (var level in levelSet)
    {
      Levels.Add(level);
    }
    // A level that no longer appears in the rebuilt list falls back to no level filter.
    _levelFilter = Levels.Contains(previous) ? previous : AllLevels;
    Raise(nameof(LevelFilter));

    KnownPackages.Clear();
    foreach (var package in _settings.KnownPackages())
    {
      KnownPackages.Add(package);
    }

    // Filter and SelectionChanged run after All is refilled, so the counts they raise come from
    // the new rows.
    Filter();
    SelectionChanged();
    Raise(nameof(Mappings));
    Raise(nameof(MappedCount));
    Raise(nameof(CanWrite));
    Raise(nameof(HasMappings));
    Raise(nameof(ShowsNoPackages));
  }

  private void Raise([CallerMemberName] string? property = null)
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
  }
}

/// <summary>
/// One opening in the register. A thin face over the core row, adding only the checkbox, which is view state.
/// </summary>
public sealed class PackageRow : INotifyPropertyChanged
{
  private readonly PackageOpeningRow _row;
  private bool _selected;

  public PackageRow(PackageOpeningRow row)
  {
    _row = row ?? throw new ArgumentNullException(nameof(row));
  }

  public event PropertyChangedEventHandler? PropertyChanged;

  public string OpeningId => _row.OpeningId;
  public string FamilyName => _row.FamilyName;
  public string TypeName => _row.TypeName;
  public string LevelText => _row.LevelText;
  public string Mark => _row.Mark;
  public long ElementId => _row.ElementId;

  /// <summary>The opening's element reference, carried from the survey.</summary>
  public Core.Model.Values.ElementRef? Reference => _row.Opening.Reference;
  public string Package => _row.Package;
  public bool IsMapped => _row.IsMapped;

  public bool IsSelected
  {
    get => _selected;
    set
    {
      if (_selected != value)
      {
        _selected = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
      }
    }
  }

  public bool Matches(string search, string level) => _row.Matches(search, level);
}

/// <summary>One line per package: what it is called and how many openings carry it.</summary>
public sealed class PackageSummaryRow
{
  public PackageSummaryRow(string package, int openings)
  {
    Package = package ?? string.Empty;
    Openings = openings;
  }

  public string Package { get; }

  public int Openings { get; }

  public string OpeningsText => Openings == 1 ? "1 opening" : Openings + " openings";
}
