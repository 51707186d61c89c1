using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using BWICCompliance.UI.ViewModels;

namespace BWICCompliance.UI.Views;

/// <summary>
/// The opening-selection dialog shown before a scan: pick which openings to scan, then Scan or
/// Cancel.
/// <para>
/// With several rows highlighted, a click on one row's checkbox would otherwise only reach that
/// row. The highlighted rows are therefore remembered before the click, and the new tick is
/// applied to all of them through <c>ViewModel.SetSelection</c>. A shift-click on a checkbox ticks
/// or unticks every row between it and the last clicked one. Space toggles the highlighted rows
/// together.
/// </para>
/// </summary>
public partial class ScanSetupView : UserControl
{
    // The anchor of the last plain click on the opening column — the row a shift-click extends
    // from. Null until the user clicks one; a shift-click before then just toggles its own row.
    private OpeningScopeRow? _anchor;
    /// <summary>
    /// These are the rows highlighted just before the latest click or Space press. The list is
    /// empty until the first one.
    /// </summary>
    private IReadOnlyList<OpeningScopeRow> _highlighted = Array.Empty<OpeningScopeRow>();

    public ScanSetupView()
    {
        InitializeComponent();

        ScanButton.Click += (_, _) => Accepted?.Invoke(this, EventArgs.Empty);
        CancelButton.Click += (_, _) => Cancelled?.Invoke(this, EventArgs.Empty);
        SelectAllButton.Click += (_, _) => ViewModel?.SelectAllOpenings();
        ClearButton.Click += (_, _) => ViewModel?.ClearOpenings();

        // Remember what the left button is about to highlight, before anything the click does.
        OpeningGrid.PreviewMouseLeftButtonDown += (_, _) => Remember();
        // A checkbox raises Click once per toggle; listen even when the grid has already handled it.
        OpeningGrid.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnRowTicked), true);
        OpeningGrid.KeyDown += OnGridKeyDown;
    }

    /// <summary>The user chose to scan, with <see cref="ViewModel"/>'s settings.</summary>
    public event EventHandler? Accepted;

    /// <summary>The user backed out without scanning anything.</summary>
    public event EventHandler? Cancelled;

    private ScanSetupViewModel? ViewModel => DataContext as ScanSetupViewModel;

    private void Remember()
    {
        var highlighted = new List<OpeningScopeRow>(OpeningGrid.SelectedItems.Count);
        foreach (var item in OpeningGrid.SelectedItems)
            if (item is OpeningScopeRow row) highlighted.Add(row);
        _highlighted = highlighted;
    }

    private void OnRowTicked(object sender, RoutedEventArgs args)
    {
        // Only checkboxes bound to an opening row count; other button clicks routed through the
        // grid are ignored.
        if (args.OriginalSource is not CheckBox { DataContext: OpeningScopeRow row } checkBox) return;

        // Click is raised after the toggle, so IsChecked already holds the new state.
        var ticked = checkBox.IsChecked == true;
        // A shift-click leaves the anchor in place, so repeated shift-clicks all extend from the
        // same row. If either row is no longer in Openings, it is handled as a plain click.
        if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 && _anchor is not null &&
            Between(_anchor, row) is { Count: > 0 } span)
        {
            ViewModel?.SetSelection(span, ticked);
            return;
        }
        _anchor = row;
        // Applies only when the clicked row was among two or more highlighted rows. A lone row is
        // already updated by its binding.
        if (_highlighted.Count > 1 && Contains(_highlighted, row))
            ViewModel?.SetSelection(_highlighted, ticked);
    }

    private void OnGridKeyDown(object sender, KeyEventArgs args)
    {
        if (args.Key != Key.Space) return;
        Remember();
        if (_highlighted.Count == 0) return;

        // Any unticked row makes Space tick them all; only an all-ticked set is unticked. With 2
        // of 3 ticked, all 3 end up ticked.
        var allTicked = true;
        foreach (var row in _highlighted) allTicked &= row.IsSelected;
        ViewModel?.SetSelection(_highlighted, !allTicked);
        args.Handled = true; // the focused row must not also be toggled through the SelectedItems route
    }

    private IReadOnlyList<OpeningScopeRow>? Between(OpeningScopeRow from, OpeningScopeRow to)
    {
        var rows = ViewModel?.Openings;
        if (rows is null) return null;
        var a = rows.IndexOf(from);
        var b = rows.IndexOf(to);
        if (a < 0 || b < 0) return null;
        // Direction does not matter: anchor at index 5 and a click at 2 give rows 2 to 5, both
        // ends included.
        if (a > b) (a, b) = (b, a);
        var span = new List<OpeningScopeRow>(b - a + 1);
        for (var i = a; i <= b; i++) span.Add(rows[i]);
        return span;
    }

    private static bool Contains(IReadOnlyList<OpeningScopeRow> rows, OpeningScopeRow wanted)
    {
        foreach (var row in rows)
            if (ReferenceEquals(row, wanted)) return true;
        return false;
    }
}
