using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using BWICCompliance.UI.ViewModels;

namespace BWICCompliance.UI.Views;

/// <summary>Hosts a <see cref="MapPackageView"/> and closes when the view asks to close.</summary>
public partial class MapPackageWindow : Window
{
   /// <summary>Builds the window.</summary>
   public MapPackageWindow()
   {
      InitializeComponent();
      PackageView.Closed += delegate { Close(); };
   }

   /// <summary>Makes the window owned by <paramref name="ownerHandle"/>.</summary>
   /// <param name="ownerHandle">The owner window handle; zero leaves the window unowned.</param>
   public void SetOwnerWindow(nint ownerHandle)
   {
      if (ownerHandle == nint.Zero) { return; }
      new System.Windows.Interop.WindowInteropHelper(this).Owner = ownerHandle;
   }
}

/// <summary>The package mapping view: maps openings to packages.</summary>
public partial class MapPackageView : UserControl
{
   /// <summary>Builds the view and hooks its command buttons to the view model.</summary>
   public MapPackageView()
   {
      InitializeComponent();
      AssignButton.Click       += delegate { ViewModel?.Assign(); };
      SelectAllButton.Click    += delegate { ViewModel?.SelectAll(); };
      ClearSelectionButton.Click += delegate { ViewModel?.ClearSelection(); };
      RemoveButton.Click       += delegate { ViewModel?.RemoveSelected(); };
      WriteButton.Click        += async delegate { if (ViewModel != null) { await ViewModel.WriteToFileAsync(); } };
      ShowInModelButton.Click  += async delegate { await ShowHighlightedAsync(); };
      CloseButton.Click        += delegate { Closed?.Invoke(this, System.EventArgs.Empty); };

      // Captures the highlighted rows before the grid changes its selection for the click.
      OpeningGrid.PreviewMouseLeftButtonDown += delegate { Remember(); };
      // Registered with handledEventsToo so ticks are still seen after an element in the row has
      // already marked the click handled.
      OpeningGrid.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(OnRowTicked), handledEventsToo: true);
      OpeningGrid.KeyDown                    += OnGridKeyDown;
      OpeningGrid.KeyUp                      += delegate { ViewModel?.SelectionChanged(); };
      OpeningGrid.MouseDoubleClick           += async delegate { await ShowHighlightedAsync(); };
      MappingGrid.SelectionChanged           += delegate { ViewModel?.FilterToPackage(MappingGrid.SelectedItem as PackageSummaryRow); };
   }

   /// <summary>Closes the hosting window.</summary>
   public event System.EventHandler? Closed;

   /// <summary>
   /// Null when the DataContext is anything else, so every handler must tolerate a missing view
   /// model.
   /// </summary>
   private MapPackageViewModel? ViewModel => DataContext as MapPackageViewModel;

   /// <summary>The rows the next tick or key applies to: the grid's selection at the moment it is touched, taken before the grid replaces it for a plain left click.</summary>
   private IReadOnlyList<PackageRow> _highlighted = System.Array.Empty<PackageRow>();

   private void Remember()
   {
      var rows = new List<PackageRow>(OpeningGrid.SelectedItems.Count);
      foreach (object? item in OpeningGrid.SelectedItems)
      {
         if (item is PackageRow row) { rows.Add(row); }
      }
      _highlighted = rows;
   }

   /// <summary>A tick with shift down applies to everything between it and the last row touched; a tick on one of several highlighted rows applies to all of them; otherwise it applies to the row alone.</summary>
   private void OnRowTicked(object sender, RoutedEventArgs args)
   {
      if (args.OriginalSource is not CheckBox box || box.DataContext is not PackageRow row) { return; }

      bool wanted = box.IsChecked == true;

      // A shift tick works only while an anchor exists; the first tick always falls through and
      // sets one.
      if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && _anchor != null)
      {
         // Null when either row has left the list; the tick is then treated as an ordinary one.
         if (Between(_anchor, row) is IReadOnlyList<PackageRow> range)
         {
            ViewModel?.SetSelection(range, wanted);
            return;
         }
      }

      // Only non-range ticks move the anchor, so successive shift ticks all extend from the same
      // row.
      _anchor = row;

      // A single highlighted row is just the ticked row, so at least two are needed to act as a
      // group.
      if (_highlighted.Count > 1 && Contains(_highlighted, row))
      {
         ViewModel?.SetSelection(_highlighted, wanted);
         return;
      }

      // No rows are set here; the view model is only told the selection changed.
      ViewModel?.SelectionChanged();
   }

   //
   // the row the last tick or key touched; what a shift click works the range from
   //
   private PackageRow? _anchor;

   private IReadOnlyList<PackageRow>? Between(PackageRow from, PackageRow to)
   {
      if (ViewModel is not { } viewModel) { return default; }

      int a = viewModel.Rows.IndexOf(from);
      int b = viewModel.Rows.IndexOf(to);
      // IndexOf gives -1 for a row not in Rows.
      if (a < 0 || b < 0) { return default; }
      // Inclusive range in either direction: anchor at 7 and tick at 3 gives rows 3 to 7, five
      // rows.
      if (a > b) { (a, b) = (b, a); }

      var rows = new List<PackageRow>(b - a + 1);
      for (int index = a; index <= b; index++) { rows.Add(viewModel.Rows[index]); }
      return rows;
   }

   private void OnGridKeyDown(object sender, KeyEventArgs args)
   {
      if (args.Key != Key.Space) { return; }

      // No mouse press preceded a key, so the highlighted rows are read afresh here.
      Remember();
      // Nothing highlighted leaves the key unhandled for the grid.
      if (_highlighted.Count == 0) { return; }

      // the highlighted set keeps its common state as one unit: space takes it off when they are all ticked, otherwise puts it on
      bool allSelected = true;
      foreach (PackageRow row in _highlighted)
      {
         // Example: three highlighted with two ticked gives false, so all three get ticked.
         allSelected &= row.IsSelected;
      }

      ViewModel?.SetSelection(_highlighted, !allSelected);
      // Stops the grid from acting on the same space press.
      args.Handled = true;
   }

   private async System.Threading.Tasks.Task ShowHighlightedAsync()
   {
      if (ViewModel != null)
      {
         await ViewModel.ShowInModelAsync(OpeningGrid.SelectedItem as PackageRow);
      }
   }

   private static bool Contains(IReadOnlyList<PackageRow> rows, PackageRow wanted)
   {
      foreach (PackageRow row in rows)
      {
         // Compares identity, so distinct rows that compare equal stay apart.
         if (ReferenceEquals(row, wanted)) { return true; }
      }
      return false;
   }
}
