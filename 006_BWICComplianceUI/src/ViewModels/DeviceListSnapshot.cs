namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// The device list as read at one moment: whether it could be read, the machines, and the
/// entitlement line the window leads with.
/// </summary>
public sealed class DeviceListSnapshot
{
    /// <param name="succeeded">Whether the list could be read.</param>
    /// <param name="message">Why it could not, or empty.</param>
    /// <param name="rows">The machines; null is read as none.</param>
    /// <param name="summary">The seats, activations and releases in a sentence or two, or empty.</param>
    public DeviceListSnapshot(bool succeeded, string message, IReadOnlyList<DeviceRow> rows, string summary)
    {
        Succeeded = succeeded;
        Message = message ?? string.Empty;
        Rows = rows ?? Array.Empty<DeviceRow>();
        Summary = summary ?? string.Empty;
    }

    /// <summary>Whether the list could be read.</summary>
    public bool Succeeded { get; }

    /// <summary>Why it could not, or empty.</summary>
    public string Message { get; }

    /// <summary>The machines.</summary>
    public IReadOnlyList<DeviceRow> Rows { get; }

    /// <summary>The seats, activations and releases in a sentence or two, or empty.</summary>
    public string Summary { get; }

    /// <summary>A list that could not be read: no machines, and <paramref name="message"/> saying why.</summary>
    public static DeviceListSnapshot Failed(string message) =>
        new DeviceListSnapshot(false, message, Array.Empty<DeviceRow>(), string.Empty);
}
