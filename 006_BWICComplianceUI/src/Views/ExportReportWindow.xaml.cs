/*
 * Wraps the export view as a modal dialog. The view's Accepted and Cancelled events set
 * DialogResult to true or false and close the window.
 */
using System.Windows;
using System.Windows.Interop;

namespace BWICCompliance.UI.Views;

public partial class ExportReportWindow : Window
{
    public ExportReportWindow()
    {
        InitializeComponent();

        ExportView.Accepted += (_, _) =>
        {
            DialogResult = true;
            Close();
        };
        ExportView.Cancelled += (_, _) =>
        {
            DialogResult = false;
            Close();
        };
    }

    public void SetOwnerWindow(nint ownerHandle)
    {
        // A zero handle leaves the dialog unowned; any other handle becomes its native owner.
        if (ownerHandle == nint.Zero)
        {
            return;
        }

        new WindowInteropHelper(this).Owner = ownerHandle;
    }
}
