using System.ComponentModel;
using BWICCompliance.Core.Configuration;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// One model a scan or a material survey could read, the open document or a link, with what it
/// is read for: hosts, services, both or neither.
///
/// <para>
/// Notifies on <see cref="AsHosts"/> and <see cref="AsServices"/>, and raises
/// <see cref="Changed"/> with either, so the tab can recheck its warnings.
/// </para>
/// </summary>
public sealed class LinkScopeRow : INotifyPropertyChanged
{
    private bool _asHosts;
    private bool _asServices;

    /// <param name="key">The link placement's key, or null for the open document.</param>
    /// <param name="displayName">The name shown.</param>
    /// <param name="isLoaded">Whether the model is loaded, so that anything in it can be read.</param>
    /// <param name="viewVisibilityNote">What the active view's display of the link means for a scan, or null.</param>
    public LinkScopeRow(string? key, string displayName, bool isLoaded, string? viewVisibilityNote)
    {
        Key = key;
        DisplayName = displayName ?? string.Empty;
        IsLoaded = isLoaded;
        // A blank note is no note, so the view never shows an empty line under the name.
        ViewVisibilityNote = string.IsNullOrWhiteSpace(viewVisibilityNote) ? null : viewVisibilityNote;
    }

    /// <summary>The link placement's key, or null for the open document.</summary>
    public string? Key { get; }

    /// <summary>The name shown.</summary>
    public string DisplayName { get; }

    /// <summary>Whether the model is loaded in this session.</summary>
    public bool IsLoaded { get; }

    /// <summary>What the active view's display of the link means for a scan, or null.</summary>
    public string? ViewVisibilityNote { get; }

    /// <summary>Whether there is a visibility note to show.</summary>
    public bool HasViewVisibilityNote => ViewVisibilityNote is not null;

    /// <summary>Whether walls, floors and the other hosts are read from this model.</summary>
    public bool AsHosts
    {
        get => _asHosts;
        set => Set(ref _asHosts, value, nameof(AsHosts));
    }

    /// <summary>Whether pipes, ducts, trays and the other services are read from this model.</summary>
    public bool AsServices
    {
        get => _asServices;
        set => Set(ref _asServices, value, nameof(AsServices));
    }

    /// <summary>What the two ticks add up to: <see cref="ScanPurpose.None"/> when neither is on.</summary>
    public ScanPurpose Purpose =>
        (AsHosts ? ScanPurpose.Hosts : ScanPurpose.None) | (AsServices ? ScanPurpose.Services : ScanPurpose.None);

    /// <summary>Raised after either tick changes.</summary>
    public event EventHandler? Changed;

    /// <inheritdoc cref="INotifyPropertyChanged.PropertyChanged"/>
    public event PropertyChangedEventHandler? PropertyChanged;

    private void Set(ref bool field, bool value, string name)
    {
        // Writing back the same tick raises nothing, so it does not recheck the warnings.
        if (field == value)
        {
            return;
        }

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Purpose)));
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
