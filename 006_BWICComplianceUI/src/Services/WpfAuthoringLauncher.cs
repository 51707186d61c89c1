using System.Threading.Tasks;
using System.Windows;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.UI.ViewModels;
using BWICCompliance.UI.Views;

namespace BWICCompliance.UI.Services;

/// <summary>
/// Opens the tested-detail editor as a modal window over the library.
/// </summary>
/// <remarks>
/// The editor is modal, so each call has finished, and its task completed, by the time it returns.
/// </remarks>
public sealed class WpfAuthoringLauncher : IAuthoringLauncher
{
    private readonly ITestedSystemRepository _repository;
    private readonly IUserContext _userContext;
    private readonly IDialogService _dialogs;
    private readonly IClock _clock;
    private readonly IAppLogger _logger;
    private readonly Func<Window?> _owner;

    /// <param name="owner">The window the editor belongs to, read when the editor opens.</param>
    public WpfAuthoringLauncher(
        ITestedSystemRepository repository,
        IUserContext userContext,
        IDialogService dialogs,
        IClock clock,
        IAppLogger logger,
        Func<Window?> owner)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _userContext = userContext ?? throw new ArgumentNullException(nameof(userContext));
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _owner = owner ?? throw new ArgumentNullException(nameof(owner));
    }

    /// <inheritdoc />
    public Task<bool> AddAsync() => Open(AuthoringMode.Add, null);

    /// <inheritdoc />
    public Task<bool> EditAsync(TestedSystem draft) => Open(AuthoringMode.Edit, draft ?? throw new ArgumentNullException(nameof(draft)));

    /// <inheritdoc />
    public Task<bool> DuplicateAsync(TestedSystem source) => Open(AuthoringMode.Duplicate, source ?? throw new ArgumentNullException(nameof(source)));

    /// <inheritdoc />
    public Task<bool> CreateRevisionAsync(TestedSystem source) => Open(AuthoringMode.Revise, source ?? throw new ArgumentNullException(nameof(source)));

    private Task<bool> Open(AuthoringMode mode, TestedSystem? source)
    {
        var viewModel = new AddTestedDetailViewModel(_repository, _userContext, _dialogs, _clock, _logger, mode, source);
        var window = new AddTestedDetailWindow(viewModel)
        {
            Title = viewModel.Title,
        };

        // An owner that has not been shown yet, or has closed, cannot own the editor; it then opens
        // on its own, which ShowModal allows.
        Window? owner = _owner();
        bool saved = window.ShowModal(owner is not null && owner.IsLoaded ? owner : null!);
        return Task.FromResult(saved);
    }
}
