/*
 * Shows the device list with the given view model as data context. The model's asynchronous load
 * starts only once the window has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using BWICCompliance.UI.ViewModels;

namespace BWICCompliance.UI.Views;

public partial class DeviceListWindow : Window
{
    public DeviceListWindow(DeviceListViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);
        InitializeComponent();
        ViewModel = viewModel;
        DataContext = viewModel;
        Loaded += OnLoaded;
    }

    public DeviceListViewModel ViewModel { get; }

    public void SetOwnerWindow(nint ownerHandle)
    {
        // A zero handle leaves the window unowned; any other handle becomes its native owner.
        if (ownerHandle == nint.Zero)
        {
            return;
        }

        new WindowInteropHelper(this).Owner = ownerHandle;
    }

    /// <summary>
    /// This is async void because event handlers return void. ConfigureAwait(true) resumes on the
    /// UI thread, and an exception from LoadAsync is raised on the dispatcher.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e) =>
        await ViewModel.LoadAsync().ConfigureAwait(true);

    private void OnClose(object sender, RoutedEventArgs e) => Close();
}
