namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// One line of a dashboard breakdown: a level, a kind of service or a fire rating, with how many
/// openings it has and how many of them match a tested system.
/// </summary>
public sealed class DashboardBreakdownRow
{
    /// <summary>Initializes a new instance of the <see cref="DashboardBreakdownRow"/> class.</summary>
    public DashboardBreakdownRow(string label, int total, int matching)
    {
        Label = label ?? string.Empty;
        Total = total;
        Matching = matching;
    }

    /// <summary>What the line counts.</summary>
    public string Label { get; }

    /// <summary>How many openings it has.</summary>
    public int Total { get; }

    /// <summary>How many of them match a tested system.</summary>
    public int Matching { get; }

    /// <summary>How many of them still need something done.</summary>
    public int Outstanding => Total - Matching;
}
