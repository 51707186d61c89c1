using System.Windows;
using System.Windows.Interop;

using Autodesk.Revit.UI;

using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.UI.Services;
using BWICCompliance.UI.ViewModels;
using BWICCompliance.UI.Views;

using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands;

/// <summary>
/// Keeps one Tested Details Library window per Revit session.
/// Revit runs one UI thread, so a static is fine here.
/// </summary>
internal static class LibraryWindowHost
{
    private static TestedDetailsLibraryWindow? _window;

    /// <summary>
    /// Show the window, or bring an open one forward.
    /// <para>
    /// <paramref name="ownerHandle"/> is Revit's main window. WPF otherwise has no owner to hand the
    /// window to and places it against whichever HWND the Revit UI DLL hosts, which is not a predictable
    /// parent.
    /// </para>
    /// </summary>
    public static void Show(IServiceProvider services, nint ownerHandle)
    {
        ArgumentNullException.ThrowIfNull(services);

        if (_window is not null)
        {
            if (_window.WindowState == WindowState.Minimized)
            {
                _window.WindowState = WindowState.Normal;
            }

            _window.Activate();

            return;
        }

        var repository = services.GetRequiredService<ITestedSystemRepository>();
        var userContext = services.GetRequiredService<IUserContext>();
        var clock = services.GetRequiredService<IClock>();
        var logger = services.GetRequiredService<IAppLogger>();
        // All three owner lambdas read the field when called, not now; the field is only set once
        // the window exists.
        var dialogs = new WpfDialogService(() => _window);

        var viewModel = new TestedDetailsLibraryViewModel(
            repository,
            userContext,
            dialogs,
            clock,
            logger,
            authoringLauncher: new WpfAuthoringLauncher(
                repository,
                userContext,
                dialogs,
                clock,
                logger,
                owner: () => _window),
            mappingsLauncher: new RevitMaterialMappingLauncher(
                services,
                projectKey: () => services.GetRequiredService<IRevitSession>().ActiveDocumentGuid,
                owner: () => _window),
            libraryPackReader: services.GetService<ILibraryDataPackReader>(),
            libraryPackWriter: services.GetService<ILibraryDataPackWriter>());

        var window = new TestedDetailsLibraryWindow(viewModel);
        window.SetOwnerWindow(ownerHandle);
        // Without this reset a later Show would try to activate a window that has already closed.
        window.Closed += (_, _) => _window = null;

        _window = window;

        window.Show();
    }

    public static void Close()
    {
        _window?.Close();
        _window = null;
    }

    /// <summary>
    /// Zero when there is no application, which leaves the window without an owner.
    /// </summary>
    public static nint MainWindowHandle(UIApplication? application) =>
        application?.MainWindowHandle ?? nint.Zero;
}

/// <summary>
/// Opens Map Materials for the model that is active, owned by the window that asked for it.
/// </summary>
internal sealed class RevitMaterialMappingLauncher : IMaterialMappingLauncher
{
    private readonly IServiceProvider _services;
    private readonly Func<string?> _projectKey;
    private readonly Func<Window?> _owner;

    public RevitMaterialMappingLauncher(IServiceProvider services, Func<string?> projectKey, Func<Window?> owner)
    {
        _services = services ?? throw new ArgumentNullException(nameof(services));
        _projectKey = projectKey ?? throw new ArgumentNullException(nameof(projectKey));
        _owner = owner ?? throw new ArgumentNullException(nameof(owner));
    }

    // Resolves to how many mappings were saved.
    public Task<int> MapMaterialsAsync()
    {
        var projectKey = _projectKey();

        // Checked before any window opens: a null or blank key means no active model to store
        // mappings against.
        if (string.IsNullOrWhiteSpace(projectKey))
        {
            throw new InvalidOperationException(
                "Mapping materials needs a model open in Revit. Open the project and try again.");
        }

        var ownerHandle = System.IntPtr.Zero;
        var owner = _owner();

        if (owner is not null)
        {
            // Handle is zero until the owner window has been shown, in which case the dialogs open
            // unowned.
            ownerHandle = new WindowInteropHelper(owner).Handle;
        }

        return MapMaterialsWindowHost.ShowAsync(_services, projectKey, ownerHandle);
    }
}
