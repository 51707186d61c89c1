using BWICCompliance.Core.Model.Reporting;
using BWICCompliance.Core.Platform;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.UI.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// Drives the Scan Model tab: the outcome headline, the tiles and the report sections.
///
/// <para>
/// Every figure on this tab is built by <see cref="ScanReportWriter"/> and only
/// arranged here.
/// </para>
/// </summary>
public sealed partial class ScanReportViewModel : ViewModelBase
{
    private readonly IDialogService _dialogs;
    private readonly IAppLogger _logger;

    private System.Action? _openDashboard;
    private string _reportText = string.Empty;

    /// <summary>A one-sentence account of what the last scan did.</summary>
    [ObservableProperty]
    private string _instruction = string.Empty;

    /// <summary>The headline of the report, in a sentence.</summary>
    [ObservableProperty]
    private string _headline = string.Empty;

    [ObservableProperty]
    private string _unreadWarning = string.Empty;

    [ObservableProperty]
    private string _complianceMessage = string.Empty;

    /// <summary>The outcome of the button on this tab, kept here so the tab says what it did.</summary>
    [ObservableProperty]
    private string _statusMessage = string.Empty;

    /// <param name="dialogs">Reports actions that have nothing else to show for themselves.</param>
    /// <param name="logger">Records why an action could not be completed.</param>
    public ScanReportViewModel(IDialogService dialogs, IAppLogger logger)
    {
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc cref="ViewModelBase.Title"/>
    public override string Title => "Scan Model";

    /// <summary>The headline figures, in a fixed order.</summary>
    public ObservableCollection<ReportTile> Tiles { get; } = new();

    /// <summary>The full report, one expander per section.</summary>
    public ObservableCollection<ReportSectionViewModel> Sections { get; } = new();

    /// <summary>True when any linked model was left out of the count.</summary>
    public bool HasUnreadWarning => UnreadWarning.Length > 0;

    /// <summary>True when there is a compliance message to show.</summary>
    public bool HasComplianceMessage => ComplianceMessage.Length > 0;

    /// <summary>
    /// True when the last scan left a compliance dashboard to open.
    /// </summary>
    public bool CanOpenDashboard => _openDashboard is not null;

    /// <summary>
    /// Shows the outcome of one scan.
    /// </summary>
    /// <param name="result">What the scan found.</param>
    /// <param name="warnings">Problems to list in the report.</param>
    /// <param name="complianceMessage">The export's warning of its own, shown alongside rather than instead.</param>
    /// <param name="openDashboard">Shows the dashboard the review opened, when it opened one.</param>
    public void Load(
        ModelScanResult result,
        IReadOnlyList<ProgressWarning>? warnings = null,
        string complianceMessage = "",
        System.Action? openDashboard = null)
    {
        // Throwing before anything is assigned leaves the previous scan's report untouched when
        // the result is null.
        if (result is null)
        {
            throw new ArgumentNullException(nameof(result));
        }

        // For example, 3 openings with 1 service gives "3 openings, 1 service through them."
        Instruction = result.OpeningCount == 0
            ? "No BWIC openings detected."
            : Plural(result.OpeningCount, "opening") + ", "
            + Plural(result.PenetrationCount, "service") + " through them.";

        Headline = ScanReportWriter.BuildHeadline(result);

        // This text is kept only for CopyReportAsync. It is not bound, so it raises no change
        // notification.
        _reportText = ScanReportWriter.BuildDetail(result, warnings);

        UnreadWarning = DescribeUnread(result);
        // HasUnreadWarning is computed from UnreadWarning, so the view learns of its change only
        // through this explicit notification.
        OnPropertyChanged(nameof(HasUnreadWarning));

        // A caller can still pass null here. Turning it into an empty string keeps
        // HasComplianceMessage from reading Length on null.
        ComplianceMessage = complianceMessage ?? string.Empty;
        OnPropertyChanged(nameof(HasComplianceMessage));

        _openDashboard = openDashboard;
        // CanOpenDashboard is computed from the stored callback and has to be raised by hand
        // whenever the callback is replaced.
        OnPropertyChanged(nameof(CanOpenDashboard));
        // The command caches its CanExecute result, so the button keeps its old enabled state
        // until it is told to ask again.
        OpenDashboardCommand.NotifyCanExecuteChanged();

        // Each Load replaces the tiles rather than appending to them.
        Tiles.Clear();
        foreach (ReportTile tile in ScanReportWriter.BuildTiles(result))
        {
            Tiles.Add(tile);
        }

        // Every section gets a new view model, so the previous scan's expanded state is not
        // carried over.
        Sections.Clear();
        foreach (ReportSection section in ScanReportWriter.BuildSections(result, warnings))
        {
            Sections.Add(new ReportSectionViewModel(section));
        }
    }

    /// <summary>Shows the compliance dashboard the last review opened.</summary>
    [RelayCommand(CanExecute = nameof(CanOpenDashboard))]
    public void OpenDashboard()
    {
        // Reading the field once means the null check and the call use the same delegate, even if
        // Load replaces it in between.
        System.Action? open = _openDashboard;
        if (open is null)
        {
            return;
        }

        // A failing callback is logged and shown on the tab instead of escaping the command.
        try
        {
            open();
        }
        catch (Exception ex)
        {
            _logger.Error("The compliance dashboard could not be opened.", ex);
            StatusMessage = "The compliance dashboard could not be opened.";
        }
    }

    /// <summary>Copies the report to the clipboard.</summary>
    [RelayCommand]
    public async Task CopyReportAsync()
    {
        try
        {
            // Clipboard.SetText can throw when another process holds the clipboard. On failure the
            // status line keeps its old text and a warning dialog is shown instead.
            System.Windows.Clipboard.SetText(_reportText);
            StatusMessage = "The full report was copied to the clipboard.";
        }
        catch (Exception ex)
        {
            _logger.Error("The report could not be copied.", ex);
            await _dialogs.ShowWarningAsync(Title, "The clipboard was not available, so nothing was copied.");
        }
    }

    /// <summary>Opens every section.</summary>
    [RelayCommand]
    public void ExpandAll() => SetAll(expanded: true);

    /// <summary>Shuts every section.</summary>
    [RelayCommand]
    public void CollapseAll() => SetAll(expanded: false);

    private void SetAll(bool expanded)
    {
        foreach (ReportSectionViewModel section in Sections)
        {
            section.IsExpanded = expanded;
        }
    }

    private static string DescribeUnread(ModelScanResult result)
    {
        // The warning is empty when every linked model was read, and HasUnreadWarning tests
        // exactly that.
        int count = result.UnreadableSources.Count;

        if (count == 0)
        {
            return string.Empty;
        }

        var names = new System.Collections.Generic.List<string>(count);
        foreach (ModelSourceStatus status in result.UnreadableSources)
        {
            names.Add(status.Source.DisplayName);
        }

        // For example, two unreadable links give "2 linked models could not be read, ..." followed
        // by their names joined by commas.
        return Plural(count, "linked model") + " could not be read, so this scan is incomplete: "
            + string.Join(", ", names) + ". Every figure below describes only the part "
            + "of the model that was read.";
    }

    /// <summary>
    /// Invariant digits keep the wording the same in every locale. Any count but 1, zero included,
    /// takes the "s".
    /// </summary>
    private static string Plural(int count, string noun)
        => count.ToString(CultureInfo.InvariantCulture) + " " + noun + (count == 1 ? string.Empty : "s");
}
