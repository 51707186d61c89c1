namespace BWICCompliance.UI.ViewModels;

/// <summary>What came of releasing one device.</summary>
public sealed class ReleaseOutcome
{
    /// <param name="succeeded">Whether the device was released.</param>
    /// <param name="message">The licence service's own words, or empty.</param>
    /// <param name="clearedThisMachine">Whether the release also removed the licence stored on this machine.</param>
    public ReleaseOutcome(bool succeeded, string message, bool clearedThisMachine)
    {
        Succeeded = succeeded;
        Message = message ?? string.Empty;
        ClearedThisMachine = clearedThisMachine;
    }

    /// <summary>Whether the device was released.</summary>
    public bool Succeeded { get; }

    /// <summary>The licence service's own words, or empty.</summary>
    public string Message { get; }

    /// <summary>Whether the release also removed the licence stored on this machine.</summary>
    public bool ClearedThisMachine { get; }
}
