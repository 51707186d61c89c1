namespace BWICCompliance.UI.ViewModels;

/// <summary>What the tested-detail editor was opened to do.</summary>
public enum AuthoringMode
{
    /// <summary>Author a new tested detail from nothing.</summary>
    Add,

    /// <summary>Change a draft in place: same id, same revision.</summary>
    Edit,

    /// <summary>Author a new tested detail that starts as a copy of another.</summary>
    Duplicate,

    /// <summary>Author the next revision of a record that can no longer be edited.</summary>
    Revise
}
