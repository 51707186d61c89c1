using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using BWICCompliance.UI.ViewModels;

namespace BWICCompliance.UI.Views;

public partial class HelpWindow : Window
{
    public HelpWindow(HelpViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);
        InitializeComponent();
        ViewModel = viewModel;
        DataContext = viewModel;
    }

    public HelpViewModel ViewModel { get; }

    public void SetOwnerWindow(nint ownerHandle)
    {
        if (ownerHandle == nint.Zero)
        {
            return;
        }

        new System.Windows.Interop.WindowInteropHelper(this).Owner = ownerHandle;
    }

    private void OnClose(object sender, RoutedEventArgs e) => Close();

    private void OnCopyDiagnostics(object sender, RoutedEventArgs e)
    {
        // An empty report gives no clipboard write and the button label stays unchanged.
        var report = ViewModel.DiagnosticReportText;
        if (string.IsNullOrEmpty(report))
        {
            return;
        }

        try
        {
            Clipboard.SetText(report);
            // The label stays "Copied" for the rest of the window's life, including after later
            // copies.
            CopyDiagnosticsButton.Content = "Copied";
        }
        catch (Exception)
        {
            // The clipboard belongs to whatever else is running; a briefly locked one
            // is a normal condition to survive rather than an error worth a stack trace.
            MessageBox.Show(
                this,
                "The diagnostics could not be copied to the clipboard. Another application may be using it; try again.",
                "BWIC Compliance",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
    }

    /// <summary>
    /// Hand links to the default browser.
    /// </summary>
    private void OnNavigate(object sender, RequestNavigateEventArgs e)
    {
        try
        {
            // UseShellExecute hands the URI to the shell's registered handler; without it Start
            // would try to run the URI as an executable.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception)
        {
            // No shell handler is registered for this scheme — say so rather than
            // dropping the click on the floor.
            MessageBox.Show(
                this,
                $"This link could not be opened on this machine:{Environment.NewLine}{Environment.NewLine}{e.Uri.AbsoluteUri}",
                "BWIC Compliance",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        // Marking the event handled, even after a failure, keeps the Hyperlink from also trying to
        // navigate inside the window.
        e.Handled = true;
    }
}
