using System;
using BWICCompliance.Core.Model.Assessment;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// One status total on the dashboard. Ticking it lists only openings of the ticked statuses; the
/// totals themselves always count the whole run.
/// </summary>
public sealed partial class DashboardStatusRow : ObservableObject
{
    private readonly Action _changed;

    /// <summary>Whether openings of this status are listed when any status is ticked.</summary>
    [ObservableProperty]
    private bool _isSelected;

    /// <summary>How many of the run's openings reached the status.</summary>
    [ObservableProperty]
    private int _count;

    /// <param name="status">The status counted.</param>
    /// <param name="label">The status in the words the user sees.</param>
    /// <param name="changed">Called when the tick changes, so the list is filtered again.</param>
    public DashboardStatusRow(ComplianceStatus status, string label, Action changed)
    {
        Status = status;
        Label = label ?? string.Empty;
        _changed = changed ?? throw new ArgumentNullException(nameof(changed));
    }

    /// <summary>The status counted.</summary>
    public ComplianceStatus Status { get; }

    /// <summary>The status in words.</summary>
    public string Label { get; }

    partial void OnIsSelectedChanged(bool value) => _changed();
}
