using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.UI.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// The project's recorded assessments: the list, the openings of the one selected, and a
/// comparison of any two that says which openings changed result, which were assessed in a
/// different configuration, and whether the ruleset or the library moved in between.
/// </summary>
/// <remarks>
/// A record is read in full only when it is opened or compared. A record whose file cannot be read
/// is still listed, so a damaged one is seen rather than lost.
/// </remarks>
public sealed partial class AssessmentHistoryViewModel : ViewModelBase
{
    private readonly IDialogService _dialogs;
    private readonly IAppLogger _logger;
    private readonly IRecordedAssessmentReader _reader;
    private readonly IElementSelector? _selector;

    /// <summary>The record whose openings are shown.</summary>
    [ObservableProperty]
    private HistoryRecordRow? _selectedRecord;

    /// <summary>One of the two records to compare.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CompareCommand))]
    private HistoryRecordRow? _compareFirst;

    /// <summary>The other record to compare.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CompareCommand))]
    private HistoryRecordRow? _compareSecond;

    /// <summary>The opening selected in the record shown.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanShowInModel))]
    [NotifyCanExecuteChangedFor(nameof(ShowInModelCommand))]
    private RecordedOpeningRow? _selectedOpening;

    /// <summary>What the record shown says of itself: when, by whom, against which ruleset and library.</summary>
    [ObservableProperty]
    private string _recordDetail = string.Empty;

    /// <summary>The last comparison in a few lines; empty before one is made.</summary>
    [ObservableProperty]
    private string _comparisonSummary = string.Empty;

    /// <summary>What the last action did, or why it could not.</summary>
    [ObservableProperty]
    private string _statusMessage = string.Empty;

    /// <param name="dialogs">Reports an action that failed.</param>
    /// <param name="logger">Records why a record could not be read.</param>
    /// <param name="reader">Reads a record in full.</param>
    /// <param name="selector">Shows an opening in the model; null leaves Show in Model unavailable.</param>
    public AssessmentHistoryViewModel(
        IDialogService dialogs,
        IAppLogger logger,
        IRecordedAssessmentReader reader,
        IElementSelector? selector)
    {
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        _logger = (logger ?? throw new ArgumentNullException(nameof(logger))).ForScope(nameof(AssessmentHistoryViewModel));
        _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        _selector = selector;
    }

    /// <inheritdoc />
    public override string Title => "Assessment History";

    /// <summary>The recorded assessments, newest first.</summary>
    public ObservableCollection<HistoryRecordRow> Records { get; } = new();

    /// <summary>The openings of the record shown.</summary>
    public ObservableCollection<RecordedOpeningRow> Openings { get; } = new();

    /// <summary>The openings the last comparison found changed.</summary>
    public ObservableCollection<OpeningChange> Changes { get; } = new();

    /// <summary>The folder the records are kept in.</summary>
    public string Folder { get; private set; } = string.Empty;

    /// <summary>True when nothing has been recorded for the project.</summary>
    public bool IsEmpty => Records.Count == 0;

    /// <summary>What the empty list says.</summary>
    public string EmptyText => "No assessment has been recorded for this project yet. "
        + "Run Scan Model, then Record Assessment, to keep one here.";

    /// <summary>True when the selected opening can be shown in the model.</summary>
    public bool CanShowInModel => _selector is not null && SelectedOpening?.Reference is not null;

    /// <summary>
    /// Lists <paramref name="records"/>, newest first. Called when the window opens and again when
    /// it is brought forward, so it always shows what is on disk now.
    /// </summary>
    public void Load(IReadOnlyList<StoredAssessment> records, string folder)
    {
        ArgumentNullException.ThrowIfNull(records);

        string? shown = SelectedRecord?.FilePath;
        string? first = CompareFirst?.FilePath;
        string? second = CompareSecond?.FilePath;

        Folder = folder ?? string.Empty;
        var rows = new List<HistoryRecordRow>();
        foreach (StoredAssessment record in records)
        {
            if (record is not null)
            {
                rows.Add(new HistoryRecordRow(record));
            }
        }
        // Newest first; a record whose time could not be read goes last.
        rows.Sort((left, right) => Nullable.Compare(right.Stored.RecordedUtc, left.Stored.RecordedUtc));

        Records.Clear();
        foreach (HistoryRecordRow row in rows)
        {
            Records.Add(row);
        }

        CompareFirst = Find(first);
        CompareSecond = Find(second);
        SelectedRecord = Find(shown);
        if (SelectedRecord is null)
        {
            Openings.Clear();
            RecordDetail = string.Empty;
        }

        OnPropertyChanged(nameof(Folder));
        OnPropertyChanged(nameof(IsEmpty));
        StatusMessage = Records.Count switch
        {
            0 => EmptyText,
            1 => "1 recorded assessment.",
            _ => Records.Count.ToString(CultureInfo.CurrentCulture) + " recorded assessments.",
        };
    }

    partial void OnSelectedRecordChanged(HistoryRecordRow? value) => Open(value);

    /// <summary>Reads the record chosen and lists its openings.</summary>
    private void Open(HistoryRecordRow? row)
    {
        Openings.Clear();
        SelectedOpening = null;
        RecordDetail = string.Empty;
        if (row is null)
        {
            return;
        }

        RecordedAssessment? record = Read(row);
        if (record is null)
        {
            return;
        }

        foreach (RecordedOpening opening in record.Openings)
        {
            Openings.Add(new RecordedOpeningRow(opening));
        }
        RecordDetail = Describe(record);
    }

    private bool CanCompare() => CompareFirst is not null && CompareSecond is not null
        && !ReferenceEquals(CompareFirst, CompareSecond);

    /// <summary>Compares the two records chosen; the older one is the earlier, whichever was picked first.</summary>
    [RelayCommand(CanExecute = nameof(CanCompare))]
    private void Compare()
    {
        Changes.Clear();
        ComparisonSummary = string.Empty;
        if (CompareFirst is null || CompareSecond is null)
        {
            return;
        }

        RecordedAssessment? first = Read(CompareFirst);
        RecordedAssessment? second = first is null ? null : Read(CompareSecond);
        if (first is null || second is null)
        {
            return;
        }

        AssessmentComparison comparison = AssessmentComparison.Compare(first, second);
        foreach (OpeningChange change in comparison.Changes)
        {
            Changes.Add(change);
        }
        ComparisonSummary = comparison.Describe();
        StatusMessage = comparison.Changes.Count == 0
            ? "No opening differs between the two records."
            : comparison.Changes.Count.ToString(CultureInfo.CurrentCulture)
                + (comparison.Changes.Count == 1 ? " opening differs." : " openings differ.");
    }

    /// <summary>Selects the chosen opening in the open model and brings it into view.</summary>
    [RelayCommand(CanExecute = nameof(CanShowInModel))]
    private async Task ShowInModelAsync()
    {
        RecordedOpeningRow? row = SelectedOpening;
        if (_selector is null || row?.Reference is null)
        {
            return;
        }

        try
        {
            SelectionOutcome outcome = await _selector.ShowAsync(row.Reference).ConfigureAwait(true);
            StatusMessage = outcome.Message.Length == 0 ? "Showing the opening in the model." : outcome.Message;
        }
        catch (Exception ex) when (ex is InvalidOperationException || ex is ObjectDisposedException)
        {
            _logger.Error("A recorded opening could not be shown in the model.", ex);
            StatusMessage = "The opening could not be shown in the model.";
            await _dialogs.ShowWarningAsync(Title, "The opening could not be shown in the model: " + ex.Message)
                .ConfigureAwait(true);
        }
    }

    /// <summary>The record in full, or null with the reason in the status when it cannot be read.</summary>
    private RecordedAssessment? Read(HistoryRecordRow row)
    {
        try
        {
            return _reader.Read(row.FilePath);
        }
        catch (Exception ex) when (ex is InvalidOperationException || ex is ArgumentException)
        {
            _logger.Error("The recorded assessment " + row.FilePath + " could not be read.", ex);
            StatusMessage = "The record " + row.AssessmentId + " could not be read: " + ex.Message;
            return null;
        }
    }

    private HistoryRecordRow? Find(string? filePath)
    {
        if (filePath is null)
        {
            return null;
        }

        foreach (HistoryRecordRow row in Records)
        {
            if (string.Equals(row.FilePath, filePath, StringComparison.OrdinalIgnoreCase))
            {
                return row;
            }
        }
        return null;
    }

    private static string Describe(RecordedAssessment record)
    {
        var text = new StringBuilder();
        text.Append("Recorded ")
            .Append(record.RecordedUtc == DateTimeOffset.MinValue
                ? "at a time that could not be read"
                : record.RecordedUtc.ToLocalTime().ToString("g", CultureInfo.CurrentCulture));
        if (record.User.Length > 0)
        {
            text.Append(" by ").Append(record.User);
        }
        text.Append('.').AppendLine();
        text.Append("Ruleset: ").AppendLine(record.Ruleset ?? "not recorded");
        text.Append("Library: ").AppendLine(record.LibrarySystems is null ? "not recorded" : record.LibrarySystems + " systems");
        if (record.Accepted is not null)
        {
            text.Append("Accepted: ").AppendLine(record.Accepted);
        }
        if (record.Note is not null)
        {
            text.AppendLine(record.Note);
        }
        return text.ToString().TrimEnd();
    }
}
