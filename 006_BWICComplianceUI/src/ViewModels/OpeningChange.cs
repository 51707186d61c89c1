namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// How one opening differs between two recorded assessments: its result, its configuration, or
/// that it is in only one of them.
/// </summary>
public sealed class OpeningChange
{
    /// <summary>Initializes a new instance of the <see cref="OpeningChange"/> class.</summary>
    public OpeningChange(
        string openingId, string level, string before, string after, bool resultChanged, bool configurationChanged)
    {
        OpeningId = openingId ?? string.Empty;
        Level = level ?? string.Empty;
        Before = before ?? string.Empty;
        After = after ?? string.Empty;
        ResultChanged = resultChanged;
        ConfigurationChanged = configurationChanged;
    }

    /// <summary>The opening's id.</summary>
    public string OpeningId { get; }

    /// <summary>The level it is on, as the later record has it where it has one.</summary>
    public string Level { get; }

    /// <summary>Its status in the earlier record; "Not in this record" when it was not there.</summary>
    public string Before { get; }

    /// <summary>Its status in the later record; "Not in this record" when it is no longer there.</summary>
    public string After { get; }

    /// <summary>True when the result differs, including an opening in only one of the records.</summary>
    public bool ResultChanged { get; }

    /// <summary>True when the opening was assessed in a different configuration.</summary>
    public bool ConfigurationChanged { get; }

    /// <summary>What changed, in words.</summary>
    public string Change => ResultChanged && ConfigurationChanged ? "Result and configuration"
        : ResultChanged ? "Result"
        : "Configuration only";
}
