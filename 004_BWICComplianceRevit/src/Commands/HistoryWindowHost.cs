using System.Collections.Generic;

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
/// One History window for the Revit session (Revit runs one UI thread, so a static is fine).
///
/// Opening Project History a second time brings the first one forward rather than starting
/// another, and loads the records it was given through <see cref="AssessmentHistoryViewModel.Load"/>.
/// </summary>
internal static class HistoryWindowHost
{
    private static AssessmentHistoryWindow? _window;

    /// <summary>
    /// Show the window, or bring an open one forward.
    ///
    /// <para><paramref name="ownerHandle"/> is Revit's main window: without it WPF hands the dialog
    /// to whichever HWND the Revit DLL hosts, and the window loses its owner.</para>
    /// </summary>
    public static void Show(
        IServiceProvider services,
        IReadOnlyList<StoredAssessment> records,
        string folder,
        nint ownerHandle)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(records);

        if (_window is not null)
        {
            // An open window is reloaded with the records passed now, so a second invocation shows
            // current data rather than what it opened with.
            _window.ViewModel.Load(records, folder);

            if (_window.WindowState == System.Windows.WindowState.Minimized)
            {
                _window.WindowState = System.Windows.WindowState.Normal;
            }

            _window.Activate();

            return;
        }

        // The dialog service reads the field lazily, so dialogs raised later are owned by this
        // window once it is assigned below.
        var viewModel = ViewModel(services, records, folder, new WpfDialogService(() => _window));

        var window = new AssessmentHistoryWindow(viewModel);
        window.SetOwnerWindow(ownerHandle);
        // Clearing the field on close lets the next Show build a fresh window instead of
        // activating a closed one.
        window.Closed += (_, _) => _window = null;

        // Assigned before Show so anything raised during showing already finds the window as
        // owner.
        _window = window;

        window.Show();
    }

    /// <summary>
    /// The window's view model over <paramref name="records"/>, loaded: the record reader and, where
    /// there is one, the element selector. Holds no window, so the history runs and is tested without one.
    /// </summary>
    internal static AssessmentHistoryViewModel ViewModel(
        IServiceProvider services, IReadOnlyList<StoredAssessment> records, string folder, IDialogService dialogs)
    {
        var viewModel = new AssessmentHistoryViewModel(
            dialogs,
            services.GetRequiredService<IAppLogger>(),
            services.GetRequiredService<IRecordedAssessmentReader>(),
            services.GetService<IElementSelector>());

        viewModel.Load(records, folder);
        return viewModel;
    }

    /// <summary>Close the window from the Revit session's shutdown. <c>Close</c> is safe to call twice.</summary>
    public static void Close()
    {
        _window?.Close();
        _window = null;
    }
}
