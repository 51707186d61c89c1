using System.Windows.Interop;

namespace BWICCompliance.UI.Views;

/// <summary>
/// Modal wrapper around <see cref="ScanSetupView"/>, with owner setup via
/// <see cref="SetOwnerWindow"/>.
/// <para>
/// The setup view's <see cref="ScanSetupView.Accepted"/> event closes the window with a dialog
/// result of <c>true</c>; its <see cref="ScanSetupView.Cancelled"/> event closes it with <c>false</c>.
/// </para>
/// </summary>
public partial class ScanSetupWindow
{
    /// <summary>
    /// Setting DialogResult in the handlers below needs the window shown with ShowDialog, which
    /// then returns true for Scan or false for Cancel.
    /// </summary>
    public ScanSetupWindow()
    {
        InitializeComponent();

        // Each of the setup view's outcomes closes the window with a definite dialog result.
        SetupView.Accepted += (_, _) => { DialogResult = true; Close(); };
        SetupView.Cancelled += (_, _) => { DialogResult = false; Close(); };
    }

    public void SetOwnerWindow(IntPtr ownerHandle)
    {
        if (ownerHandle == IntPtr.Zero) return;
        new WindowInteropHelper(this).Owner = ownerHandle;
    }
}
