using System.Windows.Controls;
using System.Windows.Input;
using BWICCompliance.UI.ViewModels;

namespace BWICCompliance.UI.Views;

/// <summary>
/// Document tab body for Compliance Dashboard.
/// </summary>
public partial class ComplianceDashboardView : UserControl {
  /// <summary>
  /// Initializes a new instance of the <see cref="ComplianceDashboardView"/> class.
  /// </summary>
  public ComplianceDashboardView() {
    InitializeComponent();
  }

  private async void OnRowDoubleClick(object sender, MouseButtonEventArgs e) {
    var vm = DataContext as ComplianceDashboardViewModel;
    // The grid raises double-click even with no selected row; skip it then.
    if (vm != null && vm.SelectedRow != null) {
      // Continues on the UI thread.
      await vm.ShowInModelAsync().ConfigureAwait(true);
    }
  }
}
