/*
 * Shows the mapping setup view as a modal dialog. The view's Accepted and Cancelled events become
 * a true or false DialogResult before the window closes.
 */
using System.Windows;
using System.Windows.Interop;

namespace BWICCompliance.UI.Views;

public partial class MapMaterialsSetupWindow : Window
{
    public MapMaterialsSetupWindow()
    {
        InitializeComponent();

        SetupView.Accepted += (_, _) =>
        {
            DialogResult = true;
            Close();
        };
        SetupView.Cancelled += (_, _) =>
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
