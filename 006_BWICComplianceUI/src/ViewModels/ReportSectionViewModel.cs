using BWICCompliance.Core.Model.Reporting;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// One report section as an expander: its heading, badge and text, and whether it is open.
/// </summary>
public sealed class ReportSectionViewModel : ObservableObject
{
    private bool _isExpanded;

    /// <param name="section">The finished section.</param>
    /// <exception cref="ArgumentNullException"><paramref name="section"/> was null.</exception>
    public ReportSectionViewModel(ReportSection section)
    {
        Section = section ?? throw new ArgumentNullException(nameof(section));
        // Opens as the section asks; the person may then open or shut it.
        _isExpanded = section.StartsExpanded;
    }

    /// <summary>The section shown.</summary>
    public ReportSection Section { get; }

    /// <inheritdoc cref="ReportSection.Title"/>
    public string Title => Section.Title;

    /// <inheritdoc cref="ReportSection.Body"/>
    public string Body => Section.Body;

    /// <inheritdoc cref="ReportSection.Badge"/>
    public string? Badge => Section.Badge;

    /// <summary>Whether there is a badge to draw beside the heading.</summary>
    public bool HasBadge => Section.Badge is not null;

    /// <inheritdoc cref="ReportSection.Severity"/>
    public ReportSeverity Severity => Section.Severity;

    /// <summary>Whether the section is open.</summary>
    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetProperty(ref _isExpanded, value);
    }
}
