/*
 * Hosts the compliance dashboard with the given view model as data context. The window's lifetime
 * drives the model: OnActivated runs once the window has loaded, and OnDeactivated runs once it
 * has closed.
 */
using BWICCompliance.UI.ViewModels;
using System.Windows;
using System.Windows.Interop;

namespace BWICCompliance.UI.Views;

public partial class ComplianceDashboardWindow : Window
{
    public ComplianceDashboardWindow(ComplianceDashboardViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);
        InitializeComponent();
        ViewModel = viewModel;
        DataContext = viewModel;

        Loaded += (_, _) => viewModel.OnActivated();
        Closed += (_, _) => viewModel.OnDeactivated();
    }

    public ComplianceDashboardViewModel ViewModel { get; }

    public void SetOwnerWindow(nint ownerHandle)
    {
        // A zero handle leaves the window unowned; any other handle becomes its native owner,
        // which may be a window outside WPF.
        if (ownerHandle == nint.Zero)
        {
            return;
        }

        new WindowInteropHelper(this).Owner = ownerHandle;
    }
}
