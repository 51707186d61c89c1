using System.Collections.Generic;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Project;
using BWICCompliance.Core.Model.Reporting;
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
/// Opens the project's assessment settings, one window per Revit session.
/// </summary>
internal static partial class ProjectSettingsWindowHost
{
    private static ProjectSettingsWindow? _window;

    // The project the window's Save writes to: the one it was made for, or last pointed at.
    private static string _projectKey = string.Empty;

    public static void Show(
        IServiceProvider services,
        string projectKey,
        IReadOnlyList<ReportSection> sections,
        AssessmentSettings settings,
        string rulesetThreshold,
        nint ownerHandle)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(sections);
        ArgumentNullException.ThrowIfNull(settings);

        var logger = services.GetRequiredService<IAppLogger>();

        // May be absent: the window is then not offered a way to register the project.
        var identity = services.GetService<IProjectIdentityStore>();

        if (_window is not null)
        {
            // Reloading points the open window, and its Save, at the project that is now active.
            _projectKey = projectKey;
            _window.ViewModel.Load(sections, settings, rulesetThreshold, Subject(identity, logger));

            if (_window.WindowState == System.Windows.WindowState.Minimized)
            {
                _window.WindowState = System.Windows.WindowState.Normal;
            }

            _window.Activate();

            return;
        }

        var viewModel = ViewModel(services, projectKey, sections, settings, rulesetThreshold, new WpfDialogService(() => _window));

        var window = new ProjectSettingsWindow(viewModel);
        window.SetOwnerWindow(ownerHandle);
        window.Closed += (_, _) => _window = null;

        _window = window;

        window.Show();
    }

    /// <summary>
    /// The window's view model, loaded: saving to the project's settings store, registering
    /// through the identity store when there is one, and the usage-data answer to its store.
    /// </summary>
    internal static ProjectSettingsViewModel ViewModel(
        IServiceProvider services,
        string projectKey,
        IReadOnlyList<ReportSection> sections,
        AssessmentSettings settings,
        string rulesetThreshold,
        IDialogService dialogs)
    {
        var logger = services.GetRequiredService<IAppLogger>();
        var identity = services.GetService<IProjectIdentityStore>();
        var store = services.GetRequiredService<IProjectSettingsStore>();
        var consent = services.GetService<ITelemetryConsentStore>();
        _projectKey = projectKey;

        var viewModel = new ProjectSettingsViewModel(
            dialogs,
            logger,
            candidate => Save(store, logger, _projectKey, candidate),
            identity is null
                ? null
                : () => RegisterAsync(identity, services, logger),
            consent);

        viewModel.Load(sections, settings, rulesetThreshold, Subject(identity, logger));
        return viewModel;
    }

    /// <summary>
    /// The licence subject of the active project, read without throwing; problems go to the log.
    /// </summary>
    private static LicenceSubject Subject(IProjectIdentityStore? identity, IAppLogger logger)
    {
        return LicenceSubject.ReadSafely(identity, logger.Warn);
    }

    /// <summary>
    /// Writes the settings, or says that it could not and returns <c>false</c> — which keeps the
    /// window open with what was typed rather than throwing that away.
    /// </summary>
    private static bool Save(
        IProjectSettingsStore store,
        IAppLogger logger,
        string projectKey,
        AssessmentSettings settings)
    {
        try
        {
            store.SaveAssessmentSettings(projectKey, settings);

            return true;
        }
        catch (global::System.Exception exception)
            when (exception is ArgumentException or global::System.IO.IOException or UnauthorizedAccessException)
        {
            // Saying why the settings were not saved is this host's job.
            logger.Error("Could not save the project's assessment settings.", exception);

            Autodesk.Revit.UI.TaskDialog.Show(
                "BWIC Compliance — Project Settings",
                "The settings were not saved." + Environment.NewLine + Environment.NewLine + exception.Message);

            // False keeps the window open with the user's edits.
            return false;
        }
    }

    /// <summary>Closes the window, for the Revit session's shutdown. <c>Close</c> is safe to call twice.</summary>
    public static void Close()
    {
        _window?.Close();
        _window = null;
    }
}
