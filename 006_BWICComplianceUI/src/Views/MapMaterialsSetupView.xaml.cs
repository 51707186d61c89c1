/*
 * Presents the material mapping setup. Its Map and Cancel buttons only raise Accepted or
 * Cancelled, leaving the host to act.
 */
using System.Windows.Controls;

namespace BWICCompliance.UI.Views;

public partial class MapMaterialsSetupView : UserControl
{
    public MapMaterialsSetupView()
    {
        InitializeComponent();

        MapButton.Click += (_, _) => Accepted?.Invoke(this, EventArgs.Empty);
        CancelButton.Click += (_, _) => Cancelled?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? Accepted;
    public event EventHandler? Cancelled;
}
