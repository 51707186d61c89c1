using System.Windows;

namespace BWICCompliance.UI.Views;

/// <summary>
/// Freezable that carries a binding source into a data template the parent tree never
/// reaches.
/// </summary>
public sealed class BindingProxy : Freezable
{
    /// <summary>
    /// Being a Freezable, the proxy inherits the DataContext even from a resource, which lets a
    /// template bind through Data.
    /// </summary>
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register(
            nameof(Data),
            typeof(object),
            typeof(BindingProxy),
            new UIPropertyMetadata(null));

    public object? Data
    {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    /// <summary>
    /// Freezable cloning needs a fresh instance of the concrete type; without this override,
    /// copying the proxy fails.
    /// </summary>
    protected override Freezable CreateInstanceCore() => new BindingProxy();
}
