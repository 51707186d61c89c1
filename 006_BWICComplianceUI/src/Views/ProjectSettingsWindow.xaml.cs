/*
 * Binds a project settings view model as the window's data context after the XAML loads, and can
 * attach the window to a native owner window by handle.
 */
using System.Windows.Interop;
using BWICCompliance.UI.ViewModels;

namespace BWICCompliance.UI.Views;

/// <summary>
/// Modal wrapper around <see cref="ProjectSettingsView"/>.
/// </summary>
public partial class ProjectSettingsWindow
{
    public ProjectSettingsWindow(ProjectSettingsViewModel viewModel)
    {
        if (viewModel is null) throw new ArgumentNullException(nameof(viewModel));

        InitializeComponent();
        ViewModel = viewModel;
        DataContext = viewModel;
    }

    public ProjectSettingsViewModel ViewModel { get; }

    public void SetOwnerWindow(IntPtr ownerHandle)
    {
        // A zero handle is ignored, so any owner already set stays as it was.
        if (ownerHandle == IntPtr.Zero) return;
        new WindowInteropHelper(this).Owner = ownerHandle;
    }
}
