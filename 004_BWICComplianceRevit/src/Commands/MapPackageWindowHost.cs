using System.Collections.Generic;
using BWICCompliance.Core.Configuration;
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
/// Opens Map Package for the model that is active, and only offers what Scan Model has already
/// found there.
///
/// The openings it lists are the last scan's conclusion: mapping a package to an opening the
/// engine did not assess would write to a BWIC that was never judged.
///
/// One window per session: Revit runs one UI thread, so a static is enough, and invoking it
/// again brings the open window forward.
/// </summary>
internal static class MapPackageWindowHost
{
    private static MapPackageWindow? _window;
    
    /// <summary>
    /// Opens the window for the active project, or brings an open one forward.
    ///
    /// <para>Returns the reason there is nothing to map, rather than opening an empty window
    /// that would make the scan look broken: the next step is a Scan Model, not this window.</para>
    /// </summary>
    public static string? Show(IServiceProvider services, string projectKey, nint ownerHandle)
    {
        ArgumentNullException.ThrowIfNull(services);
        
        // An open window is not refreshed with the latest scan; it is only brought forward.
        if (_window is not null)
        {
            if (_window.WindowState == System.Windows.WindowState.Minimized)
            {
                _window.WindowState = System.Windows.WindowState.Normal;
            }

            _window.Activate();

            return null;
        }

        var viewModel = ViewModel(services, projectKey, dialogs: null, out var problem);
        if (viewModel is null)
        {
            return problem;
        }

        var window = new MapPackageWindow();
        window.DataContext = viewModel;
        window.SetOwnerWindow(ownerHandle);

        // Reset on close so the next Show builds a new window from the latest scan.
        window.Closed += (_, _) => _window = null;
        _window = window;
        window.Show();

        services.GetRequiredService<IAppLogger>().ForScope("Map Package").Info($"Opened with {viewModel.All.Count} opening(s) from the last scan.");

        return null;
    }

    /// <summary>
    /// The window's view model over the last scan's openings, with the packages the model already
    /// holds taken up; null, with the reason in <paramref name="problem"/>, when there is nothing
    /// to map. Holds no window, so the job's logic runs and is tested without one.
    /// </summary>
    /// <param name="dialogs">The window's dialogs; null takes the add-in's own.</param>
    internal static MapPackageViewModel? ViewModel(IServiceProvider services, string projectKey, IDialogService? dialogs, out string? problem)
    {
        problem = null;
        var cache = services.GetRequiredService<ComplianceRunCache>();

        // A run with nothing assessed is treated the same as no run at all.
        if (!cache.TryGet(projectKey, out var run) || run.Assessed.Count == 0)
        {
            problem = "Run Scan Model first. Map Package lists the BWIC openings that scan found, " +
                      "so before one there is nothing to map.";
            return null;
        }

        var openings = OpeningsIn(run);

        // Can be empty even after a scan, when every assessed opening is linked or lacks a
        // UniqueId.
        if (openings.Count == 0)
        {
            problem = "The last scan found no BWIC openings to map.";
            return null;
        }

        var store = services.GetRequiredService<IProjectSettingsStore>();
        var logger = services.GetRequiredService<IAppLogger>().ForScope("Map Package");
        var settings = store.LoadPackageMappings(projectKey);
        var writer = services.GetRequiredService<IPackageWriter>();

        // Fold in what the model already holds before anything is shown, so a package already
        // on an opening is not offered to be written again.
        var adoption = AdoptWhatTheModelHolds(services, writer, settings, openings, logger);

        // Only saved when adoption changed something, so opening the window alone does not rewrite
        // settings.
        if (adoption.Changed)
        {
            try
            {
                store.SavePackageMappings(projectKey, settings);
            }
            catch (ArgumentException exception)
            {
                logger.Warn($"The adopted mappings could not be saved: {exception.Message}");
            }
        }

        return new MapPackageViewModel(
            openings,
            settings,
            writer,
            services.GetRequiredService<IPackageParameterBinder>(),
            services.GetRequiredService<IElementSelector>(),
            dialogs ?? services.GetRequiredService<IDialogService>(),
            persist: () => store.SavePackageMappings(projectKey, settings));
    }

    /// <summary>Closes the window for the Revit session's shutdown. Safe to call twice.</summary>
    public static void Close()
    {
        _window?.Close();
        _window = null;
    }

    /// <summary>
    /// Read what the model already carries and fold it into the mappings.
    ///
    /// <para>Only when the call can run inline: waiting here for an external event would block
    /// the thread that raises it.</para>
    /// </summary>
    private static PackageAdoptionResult AdoptWhatTheModelHolds(
        IServiceProvider services,
        IPackageWriter writer,
        PackageMappingSettings settings,
        IReadOnlyList<ScannedOpening> openings,
        IAppLogger logger)
    {
        if (!services.GetRequiredService<IRevitTaskRunner>().CanRunInline)
        {
            logger.Info("The model's own packages were not read back: this call could not run inline, and waiting for an external event here would block the thread that raises it.");

            return PackageAdoptionResult.Nothing;
        }

        // Openings without a reference are skipped, so the read covers only those that can be
        // found in the model.
        var references = new List<Core.Model.Values.ElementRef>(openings.Count);

        foreach (var opening in openings)
        {
            if (opening.Reference is not null)
            {
                references.Add(opening.Reference);
            }
        }

        if (references.Count == 0)
        {
            return PackageAdoptionResult.Nothing;
        }

        try
        {
            // Blocking on the task is allowed only because CanRunInline was checked above.
            var instances = writer
                .ReadAsync(references, settings.ParameterName)
                .GetAwaiter()
                .GetResult();

            var result = PackageAdoption.Adopt(settings, instances);

            // Logged only when something was adopted or disagreed with.
            if (result.Adopted > 0 || result.Disagreed > 0)
            {
                logger.Info(result.Describe());
            }

            return result;
        }
        catch (InvalidOperationException exception)
        {
            logger.Warn($"The model's own packages could not be read: {exception.Message}");
            return PackageAdoptionResult.Nothing;
        }
    }

    /// <summary>
    /// The hand-off, shaped for the view model: every assessed opening in the host model whose
    /// reference carries a <c>UniqueId</c>. Openings from linked models, or without one, are
    /// left out.
    /// </summary>
    private static IReadOnlyList<ScannedOpening> OpeningsIn(CachedRun run)
    {
        var openings = new List<ScannedOpening>(run.Assessed.Count);

        foreach (var assessed in run.Assessed)
        {
            var bwic = assessed.Configuration.Opening;
            var reference = bwic.Ref;

            if (reference is null
                || string.IsNullOrWhiteSpace(reference.UniqueId)
                || reference.IsFromLink)
            {
                continue;
            }

            openings.Add(new ScannedOpening(
                reference.UniqueId,
                bwic.FamilyName,
                bwic.TypeName,
                bwic.LevelName,
                bwic.OpeningMark,
                reference.Id));
        }

        return openings;
    }
}
