namespace BWICCompliance.UI.ViewModels;

/// <summary>One machine this licence is activated on, as the device list shows it.</summary>
public sealed class DeviceRow
{
    /// <param name="deviceId">The id a release is addressed by.</param>
    /// <param name="name">The machine's name, or what stands in for one.</param>
    /// <param name="detail">When it was activated and with which version, or empty.</param>
    /// <param name="isThisMachine">Whether it is the machine the window runs on.</param>
    public DeviceRow(string deviceId, string name, string detail, bool isThisMachine)
    {
        DeviceId = deviceId ?? string.Empty;
        Name = name ?? string.Empty;
        Detail = detail ?? string.Empty;
        IsThisMachine = isThisMachine;
    }

    /// <summary>The id a release is addressed by.</summary>
    public string DeviceId { get; }

    /// <summary>The machine's name, or what stands in for one.</summary>
    public string Name { get; }

    /// <summary>When it was activated and with which version, or empty.</summary>
    public string Detail { get; }

    /// <summary>Whether it is the machine the window runs on.</summary>
    public bool IsThisMachine { get; }

    /// <summary>
    /// Whether the row offers a release. This machine's own entry is not offered: its licence is
    /// removed from Help, which also clears what is stored here.
    /// </summary>
    public bool CanRelease => !IsThisMachine && DeviceId.Length > 0;
}
