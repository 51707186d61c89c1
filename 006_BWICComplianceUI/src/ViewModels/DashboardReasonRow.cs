namespace BWICCompliance.UI.ViewModels;

/// <summary>One of the most common reasons openings fall short, with how many openings it stops.</summary>
public sealed class DashboardReasonRow
{
    /// <summary>Initializes a new instance of the <see cref="DashboardReasonRow"/> class.</summary>
    public DashboardReasonRow(string reason, int openings)
    {
        Reason = reason ?? string.Empty;
        Openings = openings;
    }

    /// <summary>The check that blocked, or the run's reason where no check decided.</summary>
    public string Reason { get; }

    /// <summary>How many openings it stops.</summary>
    public int Openings { get; }
}
