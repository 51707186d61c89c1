/*
 * Hosts the view model in a WPF window, activating it once the window has loaded and deactivating
 * it after the window closes. An optional native owner handle can parent the window to a non-WPF
 * window.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using BWICCompliance.UI.ViewModels;

namespace BWICCompliance.UI.Views
{
    public partial class AssessmentHistoryWindow : Window
    {
        public AssessmentHistoryWindow(AssessmentHistoryViewModel viewModel)
        {
            ArgumentNullException.ThrowIfNull(viewModel);

            InitializeComponent();
            ViewModel = viewModel;
            DataContext = viewModel;
            Loaded += (_, _) => viewModel.OnActivated();
            Closed += (_, _) => viewModel.OnDeactivated();
        }

        public AssessmentHistoryViewModel ViewModel { get; }

        public void SetOwnerWindow(nint ownerHandle)
        {
            // A zero handle leaves the current owner unchanged.
            if (ownerHandle == IntPtr.Zero)
            {
                return;
            }

            new WindowInteropHelper(this).Owner = ownerHandle;
        }
    }
}
