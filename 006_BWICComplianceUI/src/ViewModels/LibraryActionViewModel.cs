using System;
using System.Threading.Tasks;
using BWICCompliance.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

using System.Windows.Input;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// One bottom-bar button as the UI sees it: its caption, its availability, and why it is refused.
/// </summary>
/// <remarks>
/// <para>
/// The library decides whether an action may run and why not; the application only asks —
/// <see cref="IsAvailable"/> drives the button's availability and <see cref="Refusal"/> becomes its tooltip,
/// verbatim as the library phrased it.
/// </para>
/// <para>
/// <see cref="Command"/> takes no parameter and the action rides the instance, so the bar needs no
/// per-button wiring beyond the data binding that already refreshes <see cref="IsAvailable"/>.
/// </para>
/// </remarks>
public sealed partial class LibraryActionViewModel : ObservableObject
{
    private readonly Func<Task> _execute;

    [ObservableProperty]
    private bool _isAvailable;

    [ObservableProperty]
    private string? _refusal;

    /// <summary>Initializes a new instance of the <see cref="LibraryActionViewModel"/> class.</summary>
    public LibraryActionViewModel(LibraryAction action, Func<Task> execute)
    {
        Action = action;
        Label = LibraryActions.Label(action);
        // A null action throws here, not later when the button is pressed.
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        // The command reads IsAvailable from this instance on every query, not a copy.
        Command = new ActionCommand(this);
    }

    /// <summary>The action this button fires.</summary>
    public LibraryAction Action { get; }

    /// <summary>The caption — the label every host must use for the action.</summary>
    public string Label { get; }

    /// <summary>What the button fires. Takes no parameter.</summary>
    public ICommand Command { get; }

    /// <summary>
    /// The button's tooltip: the library's reason when the action is refused, the caption otherwise.
    /// </summary>
    public string Tooltip => IsAvailable ? Label : Refusal ?? Label;

    /// <summary>Re-reads the library's availability verdict.</summary>
    /// <remarks>
    /// A non-empty <paramref name="notImplementedReason"/> overrides the library's verdict and becomes the
    /// refusal, verbatim.
    /// </remarks>
    public void Update(ActionAvailability availability, string? notImplementedReason)
    {
        // Throws on null even when notImplementedReason would override it.
        ArgumentNullException.ThrowIfNull(availability);

        // A whitespace-only reason is ignored, and the library's verdict is used instead.
        if (!string.IsNullOrWhiteSpace(notImplementedReason))
        {
            IsAvailable = false;
            Refusal = notImplementedReason;
        }
        else
        {
            IsAvailable = availability.IsAvailable;
            Refusal = availability.Refusal;
        }

        // Tooltip is computed, so it is raised by hand. The button must also re-query CanExecute.
        OnPropertyChanged(nameof(Tooltip));
        (Command as ActionCommand)?.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// ConfigureAwait(true) keeps the continuation on the UI thread.
    /// </summary>
    private async Task ExecuteAsync() => await _execute().ConfigureAwait(true);

    private sealed class ActionCommand : ICommand
    {
        private readonly LibraryActionViewModel _owner;
        /// <summary>
        /// Set while a run is in flight, so a second press does nothing until it finishes.
        /// </summary>
        private bool _running;

        public ActionCommand(LibraryActionViewModel owner) => _owner = owner;

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) => _owner.IsAvailable && !_running;

        /// <summary>
        /// ICommand.Execute returns void, so this is async void. An exception from the action is
        /// rethrown on the UI context.
        /// </summary>
        public async void Execute(object? parameter)
        {
            // Execute can be invoked without CanExecute being consulted, so the check is repeated.
            if (!CanExecute(parameter))
                return;

            _running = true;
            // Disables the button for the duration of the run.
            RaiseCanExecuteChanged();
            try
            {
                await _owner.ExecuteAsync().ConfigureAwait(true);
            }
            finally
            {
                // Cleared in finally, so a failing action does not leave the button disabled.
                _running = false;
                RaiseCanExecuteChanged();
            }
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
