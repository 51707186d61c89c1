namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// The Export Report window: the figures the schedule will carry, and the kind of schedule
/// chosen. Plain data; the command reads <see cref="Kind"/> once the window closes.
/// </summary>
public sealed class ExportReportViewModel : ViewModelBase
{
    private ExportReportKind _kind = ExportReportKind.Standard;

    /// <inheritdoc />
    public override string Title => "Export Report";

    /// <summary>How many openings the last run assessed.</summary>
    public int AssessedCount { get; set; }

    /// <summary>How many of them have a responsibility in question.</summary>
    public int UnresolvedCount { get; set; }

    /// <summary>Whether any opening has been given a package, so the schedule can say who answers for it.</summary>
    public bool HasResponsibilities { get; set; }

    /// <summary>The kind of schedule chosen.</summary>
    public ExportReportKind Kind
    {
        get => _kind;
        set
        {
            if (SetProperty(ref _kind, value))
            {
                // The two option flags are read from the kind, so both follow it.
                OnPropertyChanged(nameof(IsStandard));
                OnPropertyChanged(nameof(IsExtended));
            }
        }
    }

    /// <summary>Whether the standard schedule is chosen; setting it true chooses it.</summary>
    public bool IsStandard
    {
        get => Kind == ExportReportKind.Standard;
        // A false value is ignored: the radio button being cleared must not choose anything.
        set { if (value) Kind = ExportReportKind.Standard; }
    }

    /// <summary>Whether the extended schedule is chosen; setting it true chooses it.</summary>
    public bool IsExtended
    {
        get => Kind == ExportReportKind.Extended;
        set { if (value) Kind = ExportReportKind.Extended; }
    }
}
