/*
 * Shows a scan report view model as the window's data context, and can attach the window to a
 * native owner window by handle.
 */
using System.Windows.Interop;
using BWICCompliance.UI.ViewModels;

namespace BWICCompliance.UI.Views;

/// <summary>
/// Modal wrapper around <see cref="ScanReportView"/>.
/// </summary>
public partial class ScanReportWindow
{
    public ScanReportWindow(ScanReportViewModel viewModel)
    {
        if (viewModel is null) throw new ArgumentNullException(nameof(viewModel));

        InitializeComponent();
        ViewModel = viewModel;
        DataContext = viewModel;
        // The model's activation follows the window's lifetime: OnActivated runs once the window
        // has loaded, and OnDeactivated runs after it has closed.
        Loaded += (_, _) => viewModel.OnActivated();
        Closed += (_, _) => viewModel.OnDeactivated();
    }

    public ScanReportViewModel ViewModel { get; }

    public void SetOwnerWindow(IntPtr ownerHandle)
    {
        if (ownerHandle == IntPtr.Zero) return;
        new WindowInteropHelper(this).Owner = ownerHandle;
    }
}
