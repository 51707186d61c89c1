using System;
using System.Windows.Interop;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Licensing;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.UI.Services;
using BWICCompliance.UI.ViewModels;
using BWICCompliance.UI.Views;
using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands
{
    /// <summary>
    /// Keeps at most one compliance dashboard open. Shown from the ribbon, refreshed by a finished report run, and closed ahead of an add-in reset.
    /// </summary>
    internal static class DashboardWindowHost
    {
        private static ComplianceDashboardWindow _window;
        private static PackageMappingSettings _packages;

        /// <summary>Opens the dashboard over <paramref name="run"/>, or brings the existing one forward refreshed to it.</summary>
        /// <param name="ownerHandle">The Revit main window, so the dashboard stays with it rather than belonging to nothing.</param>
        public static void Show(IServiceProvider services, CachedRun run, IntPtr ownerHandle)
        {
            if (services == null) throw new ArgumentNullException(nameof(services));
            if (run == null) throw new ArgumentNullException(nameof(run));

            // Read again on every show, so a dashboard brought forward also picks up
            // responsibility coverage saved since it was opened; Refresh reuses this value.
            _packages = ReadPackages(services);

            if (_window != null)
            {
                // An open dashboard is reloaded in place rather than replaced, which keeps at most
                // one window and its position.
                _window.ViewModel.Load(run.Assessed, run.Names, run.Context, _packages);
                if (_window.WindowState == System.Windows.WindowState.Minimized) _window.WindowState = System.Windows.WindowState.Normal;
                _window.Activate();
                return;
            }

            // The dialog owner is read lazily, because _window is still null while the view model
            // is built and is only set after it.
            var viewModel = ViewModel(services, run, _packages, new WpfDialogService(() => _window));

            _window = new ComplianceDashboardWindow(viewModel);
            // Owned by the Revit main window, so the dashboard closes with Revit and appears beside the document.
            _window.SetOwnerWindow(ownerHandle);
            // Clearing the field on close lets the next Show build a fresh window instead of
            // activating a closed one.
            _window.Closed += static (_, __) => _window = null;
            _window.Show();
        }

        /// <summary>
        /// The dashboard's view model over <paramref name="run"/>, loaded: the clock, the export allowance for the registered project and the
        /// element selector. Holds no window, so the dashboard's logic runs and is tested without one.
        /// </summary>
        internal static ComplianceDashboardViewModel ViewModel(IServiceProvider services, CachedRun run, PackageMappingSettings packages, IDialogService dialogs)
        {
            var clock = services.GetRequiredService<IClock>();
            var log = services.GetRequiredService<IAppLogger>();
            // Licensing is optional, as it is for the report: absent, openings stay hidden and no enable row appears.
            var entitlements = services.GetService<IEntitlementService>();
            // The project id is captured once here, so the export allowance closure keeps checking
            // against the project that was active when the dashboard opened.
            var projectId = LicenceSubject.ReadSafely(services.GetService<IProjectIdentityStore>(), log.Warn).ProjectId;
            var viewModel = new ComplianceDashboardViewModel(dialogs, clock, log, services.GetService<IElementSelector>(),
                entitlements == null ? (Func<int, ExportAllowance>)null : rows => entitlements.AllowanceForExport(projectId, rows));
            viewModel.Load(run.Assessed, run.Names, run.Context, packages);
            return viewModel;
        }

        /// <summary>
        /// Updates a dashboard that is already open to the current bundle and series, so the user is not left looking at counts for a bundle that is no longer
        /// loaded. A no-op when no dashboard is open — opening is a decision the ribbon makes, not the report run.
        /// </summary>
        public static void Refresh(CachedRun run)
        {
            if (run == null) return;
            // Uses the coverage read at the last Show, because a report run has no service
            // provider here to read it again.
            _window?.ViewModel.Load(run.Assessed, run.Names, run.Context, _packages);
        }

        /// <summary>
        /// The responsibility coverage to show against each openings row, read from the project settings of the active document. <c>null</c> leaves the
        /// column blank, which it is for a project with nothing recorded.
        /// </summary>
        internal static PackageMappingSettings ReadPackages(IServiceProvider services)
        {
            try
            {
                var documentGuid = services.GetRequiredService<IRevitSession>().ActiveDocumentGuid;
                return string.IsNullOrWhiteSpace(documentGuid)
                    ? null
                    : services.GetRequiredService<Core.Ports.Data.IProjectSettingsStore>().LoadPackageMappings(documentGuid);
            }
            catch (InvalidOperationException)
            {
                // Touched before a document was open. The dashboard is ordinarily opened beside the command that has one, so this is a column left blank
                // rather than a report given up for what is already sitting in memory.
                return null;
            }
        }

        /// <summary>Closes the dashboard if it is open. Called ahead of an add-in reset.</summary>
        public static void Close()
        {
            _window?.Close();
            // Cleared here as well as in the Closed handler, so the field is null even if Close
            // returns before that event has run.
            _window = null;
        }
    }
}
