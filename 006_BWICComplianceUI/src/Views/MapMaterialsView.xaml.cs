/*
 * Code-behind that wires the material-mapping panel's buttons and bulk-pick combo boxes to the
 * MapMaterialsViewModel held in DataContext, and raises Cancelled for the hosting window to
 * handle. Each handler looks up the view model when it fires, so it does nothing if the
 * DataContext is null or of another type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.UI.ViewModels;

namespace BWICCompliance.UI.Views;

public partial class MapMaterialsView : UserControl
{
    public MapMaterialsView()
    {
        this.InitializeComponent();
        this.ApplyButton.Click += async (_, _) =>
        {
            if (this.ViewModel != null)
                await this.ViewModel.AddToLibraryAsync();
        };
        this.CancelButton.Click += (_, _) => this.Cancelled?.Invoke(this, EventArgs.Empty);
        this.SelectAllButton.Click += (_, _) => this.ViewModel?.SelectAllShown();
        this.ClearButton.Click += (_, _) => this.ViewModel?.ClearSelection();
        this.CopyIdsButton.Click += (_, _) => this.ViewModel?.CopyElementIds(Copy);
        this.SaveButton.Click += async (_, _) =>
        {
            if (this.ViewModel != null)
                await this.ViewModel.SaveSelectionAsync();
        };
        this.LoadButton.Click += async (_, _) =>
        {
            if (this.ViewModel != null)
                await this.ViewModel.LoadSelectionAsync();
        };
        this.BulkHostsBox.SelectionChanged += (_, _) =>
        {
            // The type test skips a cleared box (null SelectedValue) or a value that is not a
            // HostMaterialFamily.
            if (this.ViewModel != null && this.BulkHostsBox.SelectedValue is HostMaterialFamily family)
                this.ViewModel.SetTickedHosts(family);
        };
        this.BulkServicesBox.SelectionChanged += (_, _) =>
        {
            if (this.ViewModel != null && this.BulkServicesBox.SelectedValue is ServiceMaterial svc)
                this.ViewModel.SetTickedServices(svc);
        };
    }

    /// <summary>
    /// Read on every event rather than cached, so a DataContext assigned after construction is
    /// still picked up.
    /// </summary>
    private MapMaterialsViewModel? ViewModel => this.DataContext as MapMaterialsViewModel;

    public event EventHandler? Cancelled;

    /// <summary>
    /// Given to CopyElementIds as the clipboard writer. It reports false instead of throwing when
    /// the clipboard cannot be opened (COMException) or the text is refused (ArgumentException).
    /// </summary>
    private static bool Copy(string text)
    {
        try
        {
            Clipboard.SetText(text);
            return true;
        }
        catch (System.Runtime.InteropServices.COMException)
        {
            return false;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }
}
