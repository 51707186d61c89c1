using System;
using System.Threading.Tasks;
using System.Windows.Interop;
using BWICCompliance.Core.Model.Licensing;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Revit.Licensing;
using BWICCompliance.UI.ViewModels;
using BWICCompliance.UI.Views;
using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands
{
    /// <summary>Hosts the Help / Licence window. Resolved from the locator and shown non-modally from the ribbon, owned by the Revit main window.</summary>
    internal static class HelpWindowHost
    {
        private static HelpWindow _window;
        private static DeviceListWindow _devices;

        public static void Show(IServiceProvider services, IntPtr ownerHandle)
        {
            if (services == null) throw new ArgumentNullException(nameof(services));

            // A second Show only brings the existing window forward; the licence summary it
            // already shows is not rebuilt.
            if (_window != null)
            {
                if (_window.WindowState == System.Windows.WindowState.Minimized) _window.WindowState = System.Windows.WindowState.Normal;
                _window.Activate();
                return;
            }

            var viewModel = ViewModel(services, ownerHandle);
            _window = new HelpWindow(viewModel);
            _window.SetOwnerWindow(ownerHandle);
            // Clearing the field on close lets the next Show build a new window.
            _window.Closed += static (_, __) => _window = null;
            _window.Show();
        }

        /// <summary>
        /// The window's view model: the product card, the licence panel as it stands now, the diagnostics, and the licence actions where there is a
        /// licence client to carry them out. Holds no window, so Help's logic runs and is tested without one.
        /// </summary>
        internal static HelpViewModel ViewModel(IServiceProvider services, IntPtr ownerHandle)
        {
            // The cast yields null for any other licence service, which hides every licence action
            // and shows the development summary.
            var licence = services.GetService<ILicenseService>() as RaldaLiaLicenseService;
            var entitlements = services.GetService<IEntitlementService>();
            ProductSummary product = HelpPresenter.Product(services);

            // Read on each call, so activate and refresh report the trial as it stands at that
            // moment.
            TrialState CurrentTrial() => entitlements?.Trial;

            // The licence actions are offered only where there is a licence client to carry them out.
            Func<string, Task<LicenceSummary>> activate = null;
            Func<Task<LicenceSummary>> refresh = null;
            Action releaseThisMachine = null;
            Action seeDevices = null;
            if (licence != null)
            {
                // ConfigureAwait(true) resumes on the UI thread, where the returned summary is
                // bound to the window.
                activate = async key => HelpPresenter.Summarise(licence, await licence.ActivateAsync(key, default).ConfigureAwait(true), CurrentTrial());
                refresh = async () => HelpPresenter.Summarise(licence, await licence.RefreshAsync(default).ConfigureAwait(true), CurrentTrial());
                releaseThisMachine = licence.SignOut;
                seeDevices = () => ShowDevices(licence, product.Name, ownerHandle);
            }

            // The first summary uses the client's current state, since no state is passed in.
            var summary = HelpPresenter.Summarise(licence, trial: CurrentTrial());
            return new HelpViewModel(
                product: product,
                licence: summary,
                diagnostics: HelpPresenter.Diagnostics(services, licence),
                activate: activate,
                refresh: refresh,
                signOut: releaseThisMachine,
                diagnosticReport: DiagnosticReport.ToText(product, summary, HelpPresenter.FullDiagnostics(services, licence)),
                showDevices: seeDevices,
                // Opens the telemetry consent dialog for review at the user's request.
                showUsageData: () => TelemetryConsentWindow.Show(services.GetRequiredService<ITelemetryConsentStore>(), "BWIC Compliance", ownerHandle));
        }

        /// <summary>Closes the window if it is open. Called before an add-in reset, which withdraws what the window describes.</summary>
        public static void Close()
        {
            _window?.Close();
            _window = null;
            // The device list is closed too, since it belongs to the licence client being reset.
            _devices?.Close();
            _devices = null;
        }

        /// <summary>
        /// Opens this copy's list of its devices under the Help window, and brings it forward rather than opening a second where one is already up. The list
        /// and its release action live with the licence client, which is resolved here as <see cref="RaldaLiaLicenseService"/> for exactly that reason.
        /// </summary>
        private static void ShowDevices(RaldaLiaLicenseService licence, string productName, IntPtr ownerHandle)
        {
            if (_devices != null)
            {
                if (_devices.WindowState == System.Windows.WindowState.Minimized) _devices.WindowState = System.Windows.WindowState.Normal;
                _devices.Activate();
                return;
            }

            _devices = new DeviceListWindow(DevicesViewModel(licence, productName));
            _devices.SetOwnerWindow(ownerHandle);
            // Cleared on close so "See devices" opens a new list the next time.
            _devices.Closed += static (_, __) => _devices = null;
            _devices.Show();
        }

        /// <summary>The device list's view model: reading and releasing go to the licence client, shaped by <see cref="DeviceListPresenter"/>.</summary>
        internal static DeviceListViewModel DevicesViewModel(RaldaLiaLicenseService licence, string productName)
        {
            return new DeviceListViewModel(
                productName,
                loadDevices: async () => DeviceListPresenter.Snapshot(await licence.ListDevicesAsync().ConfigureAwait(true), licence.DeviceId),
                releaseDevice: async deviceId => DeviceListPresenter.Outcome(await licence.ReleaseAsync(deviceId).ConfigureAwait(true)));
        }
    }
}
