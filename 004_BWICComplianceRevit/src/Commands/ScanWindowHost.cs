using System;
using System.Collections.Generic;
using BWICCompliance.Core.Platform;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;
using BWICCompliance.UI.Services;
using BWICCompliance.UI.ViewModels;
using BWICCompliance.UI.Views;
using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands
{
    /// <summary>Opens the scan report window and hands it a finished snapshot.</summary>
    /// <remarks>
    /// The window owns no Revit state; it receives the finished <see cref="ModelScanResult"/> from this host.
    /// Exactly one window stays open: a scan completed while it is open loads into it rather than stacking a
    /// second window over the first.
    /// </remarks>
    internal static class ScanWindowHost
    {
        /// <summary>The window on screen, or <c>null</c> once it has been closed.</summary>
        private static ScanReportWindow _window;

        /// <summary>Shows the finished scan, reusing the open window when there is one.</summary>
        /// <param name="services">The resolution root.</param>
        /// <param name="result">The immutable scan record.</param>
        /// <param name="warnings">The scan's recorded degradations.</param>
        /// <param name="check">The compliance check attempt that produced this result.</param>
        /// <param name="ownerHandle">The Revit process window handle, or 0 while unknown.</param>
        public static void Show(IServiceProvider services, ModelScanResult result, IReadOnlyList<ProgressWarning> warnings,
            ComplianceCheckAttempt check, IntPtr ownerHandle)
        {
            if (services == null) throw new ArgumentNullException(nameof(services));
            if (result == null) throw new ArgumentNullException(nameof(result));
            if (check == null) throw new ArgumentNullException(nameof(check));

            // The Compliance Check Dashboard opens on demand, and only when the check produced a run.
            Action openDashboard = check.Run == null ? (Action)null : () => DashboardWindowHost.Show(services, check.Run, ownerHandle);

            // A second scan reloads the open window instead of opening another, keeping exactly
            // one report on screen.
            if (_window != null)
            {
                _window.ViewModel.Load(result, warnings, check.Message, openDashboard);
                // Activate alone does not restore a minimized window, so the state is reset first.
                if (_window.WindowState == System.Windows.WindowState.Minimized)
                {
                    _window.WindowState = System.Windows.WindowState.Normal;
                }
                _window.Activate();
                return;
            }

            var viewModel = new ScanReportViewModel(
                new WpfDialogService(() => _window),
                services.GetRequiredService<IAppLogger>());
            viewModel.Load(result, warnings, check.Message, openDashboard);

            var window = new ScanReportWindow(viewModel);
            window.SetOwnerWindow(ownerHandle);
            // Clearing the field on close lets the next scan create a fresh window instead of
            // loading into a closed one.
            window.Closed += (_, __) => _window = null;
            // The field is set before Show so a scan that finishes while showing finds this window
            // rather than making a second.
            _window = window;
            window.Show();
        }

        /// <summary>Closes the open window, if any.</summary>
        public static void Close()
        {
            _window?.Close();
            // Closing normally clears the field through the Closed handler; clearing again covers
            // a window whose close was cancelled.
            _window = null;
        }
    }
}
