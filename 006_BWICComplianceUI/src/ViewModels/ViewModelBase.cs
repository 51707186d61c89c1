using CommunityToolkit.Mvvm.ComponentModel;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// The base of every window's view model: change notification, a title, a busy flag and the
/// window's lifetime hooks.
/// </summary>
/// <remarks>
/// It holds no WPF types, so the view models built on it run without WPF.
/// </remarks>
public abstract class ViewModelBase : ObservableObject
{
    private bool _isBusy;

    /// <summary>The title the window shows for this view model.</summary>
    public abstract string Title { get; }

    /// <summary>True while a long action runs; the view disables what would start another.</summary>
    public bool IsBusy
    {
        get => _isBusy;
        protected set => SetProperty(ref _isBusy, value);
    }

    /// <summary>Called once the window showing this view model has loaded.</summary>
    public virtual void OnActivated()
    {
    }

    /// <summary>Called after the window showing this view model has closed.</summary>
    public virtual void OnDeactivated()
    {
    }
}
