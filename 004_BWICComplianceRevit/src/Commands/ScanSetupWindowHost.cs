using System;
using System.Linq;
using System.Threading;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.Revit.Application;
using BWICCompliance.UI.ViewModels;
using BWICCompliance.UI.Views;
using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands
{
    /// <summary>Shows the scan setup window and reduces a confirmation to a scan configuration.</summary>
    /// <remarks>
    /// The window owns no Revit state: the offer crosses as a snapshot and the confirmation comes back
    /// through a view model.
    /// </remarks>
    internal static class ScanSetupWindowHost
    {
        /// <summary>Asks the person how to scan and returns what they confirmed, or nothing when they cancel.</summary>
        /// <param name="services">The resolution root.</param>
        /// <param name="projectKey">The project the remembered scope belongs to.</param>
        /// <param name="ownerHandle">The Revit process window handle, or 0 while unknown.</param>
        /// <returns>The confirmed configuration, or <c>null</c> when the person cancelled.</returns>
        public static ScanScopeSettings Ask(IServiceProvider services, string projectKey, IntPtr ownerHandle)
        {
            if (services == null) throw new ArgumentNullException(nameof(services));

            var logger = services.GetRequiredService<IAppLogger>().ForScope("ScanSetup");
            var settingsStore = services.GetRequiredService<IProjectSettingsStore>();
            var provider = services.GetRequiredService<IScanScopeProvider>();

            ScanScopeOffer offer;
            try
            {
                // The offer is awaited synchronously because the dialog must be shown on this
                // thread; no cancellation is possible while waiting.
                offer = provider.OfferAsync(default(CancellationToken)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // An offer that cannot be read must not block the scan: the remembered scope is the fallback.
                logger.Warn("The scan scope could not be read: " + ex.Message);
                // The cancel path is skipped here, so a failed offer scans with the remembered
                // scope, which may itself be null.
                return settingsStore.LoadScanScope(projectKey);
            }

            var intersectionSettings = settingsStore.LoadIntersectionSettings(projectKey);

            // The remembered scope seeds the dialog, so the person starts from their last
            // confirmed choice for this project.
            var viewModel = new ScanSetupViewModel(offer, settingsStore.LoadScanScope(projectKey), intersectionSettings);
            var window = new ScanSetupWindow { DataContext = viewModel };
            window.SetOwnerWindow(ownerHandle);

            // ShowDialog returns null or false when the window is closed without confirming; only
            // an explicit true counts as confirmation.
            if (window.ShowDialog() != true)
            {
                logger.Info("The user cancelled the scan at the setup window.");
                return null;
            }

            // The configuration is taken before saving so a failed save still returns what the
            // person confirmed.
            var settings = viewModel.ToSettings();
            try
            {
                settingsStore.SaveScanScope(projectKey, settings);
            }
            catch (Exception ex)
            {
                // A setting that cannot be remembered degrades to the next time being asked again.
                logger.Warn("The scan scope could not be saved: " + ex.Message);
            }

            // The service categories belong to the intersection settings rather than the scan scope, so a
            // change made here is saved with them.
            if (viewModel.ApplyServiceCategories(intersectionSettings))
            {
                try
                {
                    // The same intersectionSettings instance was mutated by
                    // ApplyServiceCategories, so saving it persists the change made in the dialog.
                    settingsStore.SaveIntersectionSettings(projectKey, intersectionSettings);
                    logger.Info("The categories collected as services were changed to: "
                        + string.Join(", ", intersectionSettings.ServiceCategories));
                }
                catch (Exception ex)
                {
                    logger.Warn("The service categories could not be saved: " + ex.Message);
                }
            }

            return settings;
        }
    }
}
