using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Licensing;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.UI.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// The compliance dashboard over the last run: totals by status, breakdowns by level, service and
/// fire rating, the reasons that most often stop an opening, and the openings themselves under the
/// user's filters. Double-clicking an opening shows it in the model.
/// </summary>
/// <remarks>
/// <para>
/// The totals and breakdowns always describe the whole run; only the list is filtered. The list and
/// its counters come from Core's <see cref="DashboardBuilder"/>, so the dashboard counts exactly
/// what the schedule and the record count.
/// </para>
/// <para>
/// Openings are listed as far as the licence allows, asked of the export allowance each time the
/// list is built. Those it holds back are counted on a row that says how to see them. Without an
/// allowance (no licensing in the session) the openings stay hidden and no such row appears.
/// </para>
/// </remarks>
public sealed partial class ComplianceDashboardViewModel : ViewModelBase
{
    /// <summary>How many of the most common blocking reasons are shown.</summary>
    private const int MostCommonReasons = 5;

    private readonly IDialogService _dialogs;
    private readonly IClock _clock;
    private readonly IAppLogger _log;
    private readonly IElementSelector? _selector;
    private readonly Func<int, ExportAllowance>? _exportAllowance;

    private IReadOnlyList<AssessedOpening> _assessed = Array.Empty<AssessedOpening>();
    private LibraryNames _names = LibraryNames.Empty;
    private RunContext _context = RunContext.None;
    private PackageMappingSettings? _packages;
    private bool _loading;

    /// <summary>The opening selected in the list; double-click shows it in the model.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanShowInModel))]
    [NotifyCanExecuteChangedFor(nameof(ShowInModelCommand))]
    private DashboardRow? _selectedRow;

    /// <summary>The level listed, or null for every level.</summary>
    [ObservableProperty]
    private string? _levelFilter;

    /// <summary>The manufacturer listed, by name, or null for every manufacturer.</summary>
    [ObservableProperty]
    private string? _manufacturerFilter;

    /// <summary>Text to find in an opening's mark, family, type, level, status, reason or system.</summary>
    [ObservableProperty]
    private string _search = string.Empty;

    /// <summary>Whether the less used filters are shown.</summary>
    [ObservableProperty]
    private bool _showMoreFilters;

    /// <summary>How many openings are listed out of the run's, and how many the filter hides.</summary>
    [ObservableProperty]
    private string _listSummary = string.Empty;

    /// <summary>How many openings the licence holds back from the list and how to see them; empty when none.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasEnableRow))]
    private string _enableText = string.Empty;

    /// <summary>What the last action did, or why it could not.</summary>
    [ObservableProperty]
    private string _statusMessage = string.Empty;

    /// <param name="dialogs">Reports a selection that failed.</param>
    /// <param name="clock">When the dashboard was last loaded.</param>
    /// <param name="log">Records why an action failed.</param>
    /// <param name="selector">Shows an opening in the model; null leaves Show in Model unavailable.</param>
    /// <param name="exportAllowance">
    /// How many of the openings asked for the licence lets the dashboard list; null when the session
    /// has no licensing, which lists none.
    /// </param>
    public ComplianceDashboardViewModel(
        IDialogService dialogs,
        IClock clock,
        IAppLogger log,
        IElementSelector? selector,
        Func<int, ExportAllowance>? exportAllowance)
    {
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _log = (log ?? throw new ArgumentNullException(nameof(log))).ForScope(nameof(ComplianceDashboardViewModel));
        _selector = selector;
        _exportAllowance = exportAllowance;

        foreach (ComplianceStatus status in Enum.GetValues(typeof(ComplianceStatus)))
        {
            string label = new ComplianceResult(null, status, null, null).StatusText;
            StatusTotals.Add(new DashboardStatusRow(status, label, Rebuild));
        }
    }

    /// <inheritdoc />
    public override string Title => "Compliance Dashboard";

    /// <summary>Every status with how many of the run's openings reached it; ticking filters the list.</summary>
    public ObservableCollection<DashboardStatusRow> StatusTotals { get; } = new();

    /// <summary>The openings listed.</summary>
    public ObservableCollection<DashboardRow> Rows { get; } = new();

    /// <summary>Openings by level.</summary>
    public ObservableCollection<DashboardBreakdownRow> ByLevel { get; } = new();

    /// <summary>Openings by kind of service.</summary>
    public ObservableCollection<DashboardBreakdownRow> ByService { get; } = new();

    /// <summary>Openings by the fire rating of their host.</summary>
    public ObservableCollection<DashboardBreakdownRow> ByFireRating { get; } = new();

    /// <summary>The reasons that most often stop an opening, most frequent first.</summary>
    public ObservableCollection<DashboardReasonRow> BlockingReasons { get; } = new();

    /// <summary>The levels the run's openings are on, for the level filter.</summary>
    public ObservableCollection<FilterOption> LevelOptions { get; } = new();

    /// <summary>The manufacturers the run's openings are reported against, for the manufacturer filter.</summary>
    public ObservableCollection<FilterOption> ManufacturerOptions { get; } = new();

    /// <summary>Every opening of the run.</summary>
    public int Total { get; private set; }

    /// <summary>How many of the run's openings match a tested system.</summary>
    public int MatchingCount { get; private set; }

    /// <summary>The run in a sentence.</summary>
    public string Headline { get; private set; } = string.Empty;

    /// <summary>What the run was assessed against.</summary>
    public string ContextText { get; private set; } = string.Empty;

    /// <summary>When the dashboard was last loaded, in local time.</summary>
    public string LoadedText { get; private set; } = string.Empty;

    /// <summary>True when an opening is reported against a demo record.</summary>
    public bool ContainsDemoData { get; private set; }

    /// <summary>True when the run assessed nothing.</summary>
    public bool IsEmpty => Total == 0;

    /// <summary>True when the licence holds openings back from the list.</summary>
    public bool HasEnableRow => EnableText.Length > 0;

    /// <summary>True when the selected opening can be shown in the model.</summary>
    public bool CanShowInModel => _selector is not null && SelectedRow is not null;

    /// <summary>
    /// Shows the run: called when the dashboard opens, and again on an open dashboard after each
    /// run. The user's filters are kept where the new run still offers them.
    /// </summary>
    /// <param name="assessed">The run's openings.</param>
    /// <param name="names">Names for library ids; null shows the ids.</param>
    /// <param name="context">What the run was made against; null reads as unknown.</param>
    /// <param name="packages">Who is responsible for which opening; null leaves the package blank.</param>
    public void Load(
        IReadOnlyList<AssessedOpening> assessed,
        LibraryNames names,
        RunContext context,
        PackageMappingSettings? packages)
    {
        _assessed = assessed ?? Array.Empty<AssessedOpening>();
        _names = names ?? LibraryNames.Empty;
        _context = context ?? RunContext.None;
        _packages = packages;

        _loading = true;
        try
        {
            // Built without a filter first, so the totals and the offered levels and manufacturers
            // describe the whole run.
            ComplianceDashboard whole = DashboardBuilder.Build(_assessed, null, _names, _context);

            foreach (DashboardStatusRow total in StatusTotals)
            {
                total.Count = whole.CountOf(total.Status);
            }

            Total = whole.Total;
            MatchingCount = whole.CountOf(ComplianceStatus.Compliant);
            ContainsDemoData = whole.ContainsDemoData;
            Headline = DescribeRun(whole);
            ContextText = DescribeContext(_context);
            LoadedText = "Loaded " + _clock.UtcNow.ToLocalTime().ToString("g", CultureInfo.CurrentCulture) + ".";

            Fill(LevelOptions, "All levels", whole.Levels);
            Fill(ManufacturerOptions, "All manufacturers", whole.Manufacturers);
            if (LevelFilter is not null && !whole.Levels.Contains(LevelFilter, StringComparer.Ordinal))
            {
                LevelFilter = null;
            }
            if (ManufacturerFilter is not null && !whole.Manufacturers.Contains(ManufacturerFilter, StringComparer.OrdinalIgnoreCase))
            {
                ManufacturerFilter = null;
            }

            Replace(ByLevel, DashboardBreakdowns.ByLevel(_assessed));
            Replace(ByService, DashboardBreakdowns.ByService(_assessed));
            Replace(ByFireRating, DashboardBreakdowns.ByFireRating(_assessed));
            Replace(BlockingReasons, DashboardBreakdowns.BlockingReasons(_assessed, MostCommonReasons));
        }
        finally
        {
            _loading = false;
        }

        OnPropertyChanged(nameof(Total));
        OnPropertyChanged(nameof(MatchingCount));
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(Headline));
        OnPropertyChanged(nameof(ContextText));
        OnPropertyChanged(nameof(LoadedText));
        OnPropertyChanged(nameof(ContainsDemoData));
        Rebuild();
    }

    /// <summary>The filter the user's choices make.</summary>
    public DashboardFilter BuildFilter()
    {
        var statuses = StatusTotals.Where(total => total.IsSelected).Select(total => total.Status).ToList();
        return new DashboardFilter(statuses, LevelFilter, ManufacturerFilter, Search);
    }

    /// <summary>Selects the chosen opening in the model and brings it into view.</summary>
    [RelayCommand(CanExecute = nameof(CanShowInModel))]
    public async Task ShowInModelAsync()
    {
        DashboardRow? row = SelectedRow;
        if (_selector is null || row is null)
        {
            return;
        }

        try
        {
            SelectionOutcome outcome = await _selector.ShowAsync(row.Reference).ConfigureAwait(true);
            StatusMessage = outcome.Message.Length == 0
                ? "Showing " + Describe(row) + " in the model."
                : outcome.Message;
        }
        catch (Exception ex) when (ex is InvalidOperationException || ex is ObjectDisposedException)
        {
            _log.Error("The opening could not be shown in the model.", ex);
            StatusMessage = "The opening could not be shown in the model.";
            await _dialogs.ShowWarningAsync(Title, "The opening could not be shown in the model: " + ex.Message)
                .ConfigureAwait(true);
        }
    }

    /// <summary>Lists every opening again: no status, level, manufacturer or text narrows the list.</summary>
    [RelayCommand]
    private void ClearFilters()
    {
        _loading = true;
        try
        {
            foreach (DashboardStatusRow total in StatusTotals)
            {
                total.IsSelected = false;
            }
            LevelFilter = null;
            ManufacturerFilter = null;
            Search = string.Empty;
        }
        finally
        {
            _loading = false;
        }

        Rebuild();
    }

    partial void OnLevelFilterChanged(string? value) => Rebuild();
    partial void OnManufacturerFilterChanged(string? value) => Rebuild();
    partial void OnSearchChanged(string value) => Rebuild();

    /// <summary>Lists the openings the filter lets through, as far as the licence allows.</summary>
    private void Rebuild()
    {
        if (_loading)
        {
            return;
        }

        ComplianceDashboard listed = DashboardBuilder.Build(_assessed, BuildFilter(), _names, _context);
        IReadOnlyList<AssessedOpening> openings = listed.Openings;

        int shown;
        if (_exportAllowance is null)
        {
            shown = 0;
            EnableText = string.Empty;
        }
        else
        {
            ExportAllowance allowance = _exportAllowance(openings.Count);
            shown = allowance.Permission.IsAllowed ? Math.Min(allowance.Granted, openings.Count) : 0;
            EnableText = DescribeHeldBack(allowance, openings.Count - shown);
        }

        string? selectedId = SelectedRow?.Opening.Result.OpeningId;
        Rows.Clear();
        DashboardRow? reselected = null;
        for (int index = 0; index < shown; index++)
        {
            var row = new DashboardRow(openings[index], _names, _packages);
            Rows.Add(row);
            if (selectedId is not null && string.Equals(row.Opening.Result.OpeningId, selectedId, StringComparison.Ordinal))
            {
                reselected = row;
            }
        }
        SelectedRow = reselected;

        ListSummary = DescribeList(listed, shown);
    }

    private string DescribeList(ComplianceDashboard listed, int shown)
    {
        if (listed.Total == 0)
        {
            return "Nothing was assessed in the last run.";
        }

        if (_exportAllowance is null)
        {
            return "Openings are listed only where a licence is in force. The totals count all "
                + Openings(listed.Total) + ".";
        }

        string text = shown == listed.Total
            ? "All " + Openings(listed.Total) + " listed."
            : shown.ToString(CultureInfo.CurrentCulture) + " of " + Openings(listed.Total) + " listed.";
        if (listed.Hidden > 0)
        {
            text += " " + listed.Hidden.ToString(CultureInfo.CurrentCulture) + " hidden by the filter.";
        }
        return text;
    }

    /// <summary>The row that says how many openings the licence held back and how to see them; empty when none.</summary>
    private static string DescribeHeldBack(ExportAllowance allowance, int heldBack)
    {
        if (heldBack <= 0)
        {
            return string.Empty;
        }

        if (!allowance.Permission.IsAllowed)
        {
            return Openings(heldBack) + " not listed. " + allowance.Permission.Reason + " " + allowance.Permission.NextStep;
        }

        string limit = allowance.Limit is { } cap
            ? " The licence lists up to " + cap.ToString(CultureInfo.CurrentCulture) + " at a time."
            : string.Empty;
        return Openings(heldBack) + " not listed." + limit + " Open Help to see or upgrade the licence.";
    }

    private static string DescribeRun(ComplianceDashboard whole)
    {
        if (whole.Total == 0)
        {
            return "The last run assessed no opening.";
        }

        int matching = whole.CountOf(ComplianceStatus.Compliant);
        return Openings(whole.Total) + " assessed: " + matching.ToString(CultureInfo.CurrentCulture)
            + " match a tested system, " + (whole.Total - matching).ToString(CultureInfo.CurrentCulture)
            + " need attention.";
    }

    private static string DescribeContext(RunContext context)
    {
        string ruleset = string.IsNullOrWhiteSpace(context.RulesetReference) ? "an unrecorded ruleset" : context.RulesetReference;
        string text = "Assessed against " + ruleset + ".";
        if (context.ReusedCount > 0)
        {
            text += " " + Openings(context.ReusedCount) + " re-used the outcome of an identical opening.";
        }
        return text;
    }

    private static string Describe(DashboardRow row)
        => string.IsNullOrWhiteSpace(row.Mark) ? "the opening" : "opening " + row.Mark;

    private static string Openings(int count)
        => count.ToString(CultureInfo.CurrentCulture) + (count == 1 ? " opening" : " openings");

    private static void Fill(ObservableCollection<FilterOption> options, string all, IReadOnlyList<string> values)
    {
        options.Clear();
        options.Add(new FilterOption(null, all));
        foreach (string value in values)
        {
            options.Add(new FilterOption(value, value));
        }
    }

    private static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        target.Clear();
        foreach (T item in items)
        {
            target.Add(item);
        }
    }
}
