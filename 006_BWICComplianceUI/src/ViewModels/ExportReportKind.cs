namespace BWICCompliance.UI.ViewModels;

/// <summary>The kind of schedule Export Report writes.</summary>
public enum ExportReportKind
{
    /// <summary>
    /// The condensed schedule: every row, responsibility and piece of evidence, without the
    /// penetrations-tested section. First, so it is what a window left untouched chooses.
    /// </summary>
    Standard,

    /// <summary>The full schedule, with the penetrations-tested section.</summary>
    Extended
}
