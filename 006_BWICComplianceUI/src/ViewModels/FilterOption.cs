namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// One entry of a filter's pick list: the value the filter takes, for a <c>SelectedValuePath</c> of
/// <see cref="Value"/>, and its words. The "all" entry carries a null value, which narrows nothing.
/// </summary>
public sealed class FilterOption
{
    /// <summary>Initializes a new instance of the <see cref="FilterOption"/> class.</summary>
    public FilterOption(object? value, string label)
    {
        Value = value;
        Label = label ?? string.Empty;
    }

    /// <summary>The value the filter takes; null for the entry that lets everything through.</summary>
    public object? Value { get; }

    /// <summary>The entry in words.</summary>
    public string Label { get; }

    /// <inheritdoc />
    public override string ToString() => Label;
}
