/*
 * Lets the user pick a standard or extended report, then export or cancel. The buttons only raise
 * Accepted or Cancelled for a host to act on.
 */
using System.Windows.Controls;
using BWICCompliance.UI.ViewModels;

namespace BWICCompliance.UI.Views;

public partial class ExportReportView : UserControl
{
    public ExportReportView()
    {
        InitializeComponent();

        ExportButton.Click += (_, _) => Accepted?.Invoke(this, EventArgs.Empty);
        CancelButton.Click += (_, _) => Cancelled?.Invoke(this, EventArgs.Empty);

        // Pressing either option block writes its kind into the view model.
        StandardBlock.PreviewMouseLeftButtonDown += (_, _) => Choose(ExportReportKind.Standard);
        ExtendedBlock.PreviewMouseLeftButtonDown += (_, _) => Choose(ExportReportKind.Extended);
    }

    public event EventHandler? Accepted;
    public event EventHandler? Cancelled;

    /// <summary>
    /// This is null when DataContext is unset or of another type, and then Choose does nothing.
    /// </summary>
    private ExportReportViewModel? ViewModel => DataContext as ExportReportViewModel;

    private void Choose(ExportReportKind kind)
    {
        if (ViewModel is not null)
        {
            ViewModel.Kind = kind;
        }
    }
}
