/*
 * Shows a tested-details library view model as the window's data context, tells it when the window
 * loads and closes, and can attach the window to a native owner window by handle.
 */
using System.Windows.Interop;
using BWICCompliance.UI.ViewModels;

namespace BWICCompliance.UI.Views;

/// <summary>
/// Modal wrapper around <see cref="TestedDetailsLibraryView"/>. Owner setup via
/// <see cref="SetOwnerWindow"/>.
/// </summary>
public partial class TestedDetailsLibraryWindow
{
    public TestedDetailsLibraryWindow(TestedDetailsLibraryViewModel viewModel)
    {
        if (viewModel is null) throw new ArgumentNullException(nameof(viewModel));

        InitializeComponent();
        ViewModel = viewModel;
        DataContext = viewModel;
        // OnActivated waits for Loaded, so it runs only after the window is built and shown.
        Loaded += (_, _) => viewModel.OnActivated();
        Closed += (_, _) => viewModel.OnDeactivated();
    }

    public TestedDetailsLibraryViewModel ViewModel { get; }

    public void SetOwnerWindow(IntPtr ownerHandle)
    {
        // A zero handle leaves the current owner unchanged.
        if (ownerHandle == IntPtr.Zero) return;
        new WindowInteropHelper(this).Owner = ownerHandle;
    }
}
