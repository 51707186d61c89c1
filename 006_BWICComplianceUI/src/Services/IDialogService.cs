using System.Threading.Tasks;

namespace BWICCompliance.UI.Services;

/// <summary>
/// The messages, questions and file pickers a view model raises, kept behind an interface so the
/// view models stay free of WPF and can run without a window.
/// </summary>
public interface IDialogService
{
    /// <summary>Tells the user something; completes once they have closed the message.</summary>
    Task ShowInfoAsync(string title, string message);

    /// <summary>Warns the user of a problem; completes once they have closed the message.</summary>
    Task ShowWarningAsync(string title, string message);

    /// <summary>Asks the user to go ahead or not; true when they chose <paramref name="acceptText"/>.</summary>
    Task<bool> ConfirmAsync(string title, string message, string acceptText, string cancelText);

    /// <summary>
    /// Asks where to save a file. Resolves to the chosen path, or null when the user cancelled.
    /// </summary>
    /// <param name="filter">A file-dialog filter, such as <c>"CSV (*.csv)|*.csv"</c>.</param>
    /// <param name="defaultFileName">The name offered before the user types one.</param>
    Task<string?> PickSaveFileAsync(string title, string filter, string defaultFileName);

    /// <summary>Asks for a file to open. Resolves to the chosen path, or null when the user cancelled.</summary>
    Task<string?> PickOpenFileAsync(string title, string filter);
}
