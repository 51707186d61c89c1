/*
 * Dialog window hosting MapMaterialsView: the view's Cancelled event closes it with DialogResult
 * false, and SetOwnerWindow sets its owner to a native window handle if one is given.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace BWICCompliance.UI.Views;

public partial class MapMaterialsWindow : Window
{
    public MapMaterialsWindow()
    {
        this.InitializeComponent();
        this.MapView.Cancelled += (_, _) =>
        {
            this.DialogResult = false;
            this.Close();
        };
    }

    public void SetOwnerWindow(IntPtr ownerHandle)
    {
        if (ownerHandle != IntPtr.Zero)
            new WindowInteropHelper(this).Owner = ownerHandle;
    }
}
