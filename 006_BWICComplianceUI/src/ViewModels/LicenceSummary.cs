namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// The licence panel of the Help window, as the lines it shows: the status, the plan, the
/// message, this machine's device id, what the licence covers and until when, and the trial's
/// figures where a trial stands. Immutable: a new state is a new summary.
/// </summary>
public sealed class LicenceSummary
{
    /// <param name="isLicensed">Whether the product may be used on this machine.</param>
    /// <param name="hasStoredLicence">Whether a licence is stored on this machine, so it can be removed.</param>
    /// <param name="status">The state in a word or two, such as "Licensed" or "Expired".</param>
    /// <param name="headline">The plan, or what stands in for one.</param>
    /// <param name="message">What the licence service said, or empty.</param>
    /// <param name="deviceId">This machine's id, as the licence service knows it.</param>
    /// <param name="covers">Who and how many activations the licence covers, or null.</param>
    /// <param name="expires">The day the licence ends, or null for none.</param>
    /// <param name="availability">A warning about the licence's availability, or null.</param>
    /// <param name="allowanceNote">What the activation total means, or null.</param>
    public LicenceSummary(
        bool isLicensed,
        bool hasStoredLicence,
        string status,
        string headline,
        string message,
        string deviceId,
        string? covers = null,
        string? expires = null,
        string? availability = null,
        string? allowanceNote = null)
        : this(isLicensed, hasStoredLicence, status, headline, message, deviceId, covers, expires, availability, allowanceNote, null)
    {
    }

    private LicenceSummary(
        bool isLicensed,
        bool hasStoredLicence,
        string status,
        string headline,
        string message,
        string deviceId,
        string? covers,
        string? expires,
        string? availability,
        string? allowanceNote,
        TrialSummary? trial)
    {
        IsLicensed = isLicensed;
        HasStoredLicence = hasStoredLicence;
        // The required lines become empty rather than null; the optional ones are null when blank,
        // so each Has flag below is simply a null test.
        Status = status ?? string.Empty;
        Headline = headline ?? string.Empty;
        Message = message ?? string.Empty;
        DeviceId = deviceId ?? string.Empty;
        Covers = Optional(covers);
        Expires = Optional(expires);
        Availability = Optional(availability);
        AllowanceNote = Optional(allowanceNote);
        Trial = trial;
    }

    /// <summary>Whether the product may be used on this machine.</summary>
    public bool IsLicensed { get; }

    /// <summary>Whether a licence is stored on this machine, so it can be removed.</summary>
    public bool HasStoredLicence { get; }

    /// <summary>The state in a word or two.</summary>
    public string Status { get; }

    /// <summary>The plan, or what stands in for one.</summary>
    public string Headline { get; }

    /// <summary>What the licence service said, or empty.</summary>
    public string Message { get; }

    /// <summary>This machine's id, as the licence service knows it.</summary>
    public string DeviceId { get; }

    /// <summary>Who and how many activations the licence covers, or null.</summary>
    public string? Covers { get; }

    /// <summary>The day the licence ends, or null for none.</summary>
    public string? Expires { get; }

    /// <summary>A warning about the licence's availability, or null.</summary>
    public string? Availability { get; }

    /// <summary>What the activation total means, or null.</summary>
    public string? AllowanceNote { get; }

    /// <summary>The trial's figures, or null when no trial stands.</summary>
    public TrialSummary? Trial { get; }

    /// <summary>Whether there is a coverage line.</summary>
    public bool HasCovers => Covers is not null;

    /// <summary>Whether there is an end date.</summary>
    public bool HasExpires => Expires is not null;

    /// <summary>Whether there is an availability warning.</summary>
    public bool HasAvailability => Availability is not null;

    /// <summary>Whether there is a note on the activation total.</summary>
    public bool HasAllowanceNote => AllowanceNote is not null;

    /// <summary>Whether a trial block is shown.</summary>
    public bool HasTrial => Trial is not null;

    /// <summary>This summary with <paramref name="trial"/> as its trial block; null removes the block.</summary>
    public LicenceSummary With(TrialSummary? trial) =>
        new LicenceSummary(IsLicensed, HasStoredLicence, Status, Headline, Message, DeviceId,
            Covers, Expires, Availability, AllowanceNote, trial);

    /// <summary>No licence on this machine: the state after one was removed, or before any was activated.</summary>
    /// <param name="deviceId">This machine's id, kept so it can still be quoted to support.</param>
    /// <param name="message">Why, in a sentence.</param>
    public static LicenceSummary NotActivated(string deviceId, string message) =>
        new LicenceSummary(
            isLicensed: false,
            hasStoredLicence: false,
            status: "Not activated",
            headline: "No licence on this machine",
            message: message,
            deviceId: deviceId);

    private static string? Optional(string? text) => string.IsNullOrWhiteSpace(text) ? null : text;
}
