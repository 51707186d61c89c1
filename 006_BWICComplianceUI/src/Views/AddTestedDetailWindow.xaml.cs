/*
 * Hosts a view model in a WPF window that can be shown as a modal dialog or modelessly, and closes
 * the window when the view model raises Closed. In modal use, the view model's Saved flag becomes
 * both the dialog result and ShowModal's return value.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using BWICCompliance.UI.ViewModels;

namespace BWICCompliance.UI.Views
{
    public partial class AddTestedDetailWindow : Window
    {
        private bool _isModal;

        public AddTestedDetailWindow(AddTestedDetailViewModel viewModel)
        {
            ArgumentNullException.ThrowIfNull(viewModel);

            InitializeComponent();
            ViewModel = viewModel;
            DataContext = viewModel;
            Loaded += (_, _) => viewModel.OnActivated();
            viewModel.Closed += OnViewModelClosed;
        }

        public AddTestedDetailViewModel ViewModel { get; }

        public void SetOwnerWindow(nint ownerHandle)
        {
            if (ownerHandle == IntPtr.Zero)
            {
                return;
            }

            new WindowInteropHelper(this).Owner = ownerHandle;
        }

        public bool ShowModal(Window owner)
        {
            if (owner != null)
            {
                Owner = owner;
            }

            // Set before ShowDialog blocks so OnViewModelClosed knows DialogResult may be
            // assigned; WPF throws if it is set on a window not shown as a dialog.
            _isModal = true;
            ShowDialog();
            return ViewModel.Saved;
        }

        private void OnViewModelClosed(object sender, EventArgs e)
        {
            // Unsubscribes first, so the view model stops referencing this window once it closes.
            ViewModel.Closed -= OnViewModelClosed;
            if (_isModal)
            {
                DialogResult = ViewModel.Saved;
            }

            Close();
        }
    }
}
