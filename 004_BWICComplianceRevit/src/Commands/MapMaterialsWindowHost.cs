using System.Windows;
using System.Windows.Interop;

using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.UI.Services;
using BWICCompliance.UI.ViewModels;
using BWICCompliance.UI.Views;

using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands;

/// <summary>
/// The only place that joins "which models" to "go and read their materials".
///
/// It asks where to look, reads the materials in the models chosen, and then opens the
/// mapping window on that already-complete snapshot.
/// </summary>
internal static class MapMaterialsWindowHost
{
    /// <summary>
    /// Ask where to look, read those models, and open the loop. Resolves to how many mappings
    /// were saved.
    ///
    /// <paramref name="ownerHandle"/> is Revit's main window, or the window the request came
    /// from. Without an owner WPF parents both dialogs to the Revit DLL's window.
    /// </summary>
    public static async Task<int> ShowAsync(IServiceProvider services, string projectKey, nint ownerHandle)
    {
        ArgumentNullException.ThrowIfNull(services);

        var logger = services.GetRequiredService<IAppLogger>().ForScope("MapMaterials");
        var store = services.GetRequiredService<IProjectSettingsStore>();
        var scopes = services.GetRequiredService<IScanScopeProvider>();
        var survey = services.GetRequiredService<IMaterialSurveyProvider>();

        logger.Info("Invoked. Asking where to look.");

        // ConfigureAwait(true) keeps the continuation on the UI thread, which the WPF windows
        // below require.
        var scope = await AskWhereToLookAsync(scopes, store, projectKey, ownerHandle, logger).ConfigureAwait(true);

        // A cancelled setup window is not an error: zero mappings saved.
        if (scope is null)
        {
            logger.Info("The user cancelled at the where-to-look window.");

            return 0;
        }

        // Loaded only after the scope is confirmed, so cancelling reads nothing more from the
        // store.
        var intersection = store.LoadIntersectionSettings(projectKey);

        IReadOnlyList<MaterialObservation> observations;

        try
        {
            logger.Info("Reading the materials in the chosen models.");

            // No cancellation token is passed; the survey runs to completion or throws.
            observations = await survey.SurveyAsync(scope, intersection, default).ConfigureAwait(true);
        }
        catch (Exception exception)
        {
            logger.Warn($"The material survey failed: {exception.Message}");

            // Any survey failure is rethrown as InvalidOperationException carrying the original
            // message, so callers handle a single exception type.
            throw new InvalidOperationException($"The materials in this model could not be read: {exception.Message}");
        }

        if (observations.Count == 0)
        {
            // Not a bad mapping — an empty list.
            throw new InvalidOperationException(
                "No materials were found in the models you chose. " +
                "Check that the models holding the walls and the services are ticked.");
        }

        var viewModel = ViewModel(services, projectKey, observations, new WpfDialogService(() => null));

        var window = new MapMaterialsWindow();
        window.DataContext = viewModel;
        window.SetOwnerWindow(ownerHandle);
        // Modal: the method does not return until the mapping window is closed, so TotalAdded is
        // final here.
        window.ShowDialog();

        if (viewModel.TotalAdded == 0)
        {
            logger.Info("Map Materials closed without recording anything.");
        }
        else
        {
            logger.Info($"Map Materials recorded {viewModel.TotalAdded} mapping(s).");
        }

        return viewModel.TotalAdded;
    }

    /// <summary>
    /// The mapping window's view model over what the survey found, on the project's saved mappings
    /// and classification; each change it records saves both.
    /// </summary>
    internal static MapMaterialsViewModel ViewModel(IServiceProvider services, string projectKey, IReadOnlyList<MaterialObservation> observations, IDialogService dialogs)
    {
        var logger = services.GetRequiredService<IAppLogger>().ForScope("MapMaterials");
        var store = services.GetRequiredService<IProjectSettingsStore>();
        var mappings = store.LoadParameterMappings(projectKey);
        var classification = store.LoadServiceClassification(projectKey);

        // The view model edits the same mappings and classification instances that the save
        // callback writes, so each change saves the edited objects.
        return new MapMaterialsViewModel(
            observations,
            mappings,
            classification,
            dialogs,
            selections: services.GetService<IMaterialSelectionStore>(),
            persist: () =>
            {
                // Persists the edit.
                store.SaveParameterMappings(projectKey, mappings);
                // Both are saved on every change, even if only one was edited.
                store.SaveServiceClassification(projectKey, classification);
                logger.Info("Saved the project's material mappings.");
            });
    }

    private static async Task<Core.Configuration.ScanScopeSettings?> AskWhereToLookAsync(
        IScanScopeProvider scopes,
        IProjectSettingsStore store,
        string projectKey,
        nint ownerHandle,
        IAppLogger logger)
    {
        // Read the sources WITHOUT reading any model's materials.
        Core.Ports.Revit.ScanScopeOffer offer;
        
        try
        {
            offer = await scopes.SourcesOnlyAsync().ConfigureAwait(true);
        }
        catch (Exception exception)
        {
            logger.Warn($"The model's sources could not be read: {exception.Message}");

            throw new InvalidOperationException(
                $"This model could not be read: {exception.Message}");
        }

        logger.Info($"Read {offer.Links.Count} linked model(s). Showing the window.");

        // The last saved scope preselects the setup window's choices.
        var viewModel = new MapMaterialsSetupViewModel(offer, store.LoadScanScope(projectKey));

        var window = new MapMaterialsSetupWindow();
        window.DataContext = viewModel;
        window.SetOwnerWindow(ownerHandle);

        // Only an explicit OK yields settings; closing the window any other way returns null, read
        // as a cancel.
        return window.ShowDialog() == true ? viewModel.ToSettings() : null;
    }
}
