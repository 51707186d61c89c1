using System;
using System.Collections.Generic;
using BWICCompliance.Core.Services;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// One enum value offered in a pick list: the value itself, for a <c>SelectedValuePath</c> of
/// <see cref="Value"/>, and the words a person reads.
/// </summary>
public sealed class EnumChoice
{
    /// <summary>Initializes a new instance of the <see cref="EnumChoice"/> class.</summary>
    public EnumChoice(Enum value, string label)
    {
        Value = value ?? throw new ArgumentNullException(nameof(value));
        Label = label ?? string.Empty;
    }

    /// <summary>The enum value, boxed, so the view's selected value casts back to the enum.</summary>
    public object Value { get; }

    /// <summary>The value in words.</summary>
    public string Label { get; }

    /// <summary>
    /// The values as choices, each once, ordered by their words, with
    /// <paramref name="notStated"/> first so "not stated" heads the list rather than sorting among
    /// the real answers.
    /// </summary>
    public static IReadOnlyList<EnumChoice> Sorted<TEnum>(IEnumerable<TEnum> values, TEnum notStated)
        where TEnum : struct, Enum
    {
        ArgumentNullException.ThrowIfNull(values);

        var seen = new HashSet<TEnum>();
        var choices = new List<EnumChoice>();
        EnumChoice? first = null;
        foreach (TEnum value in values)
        {
            if (!seen.Add(value))
            {
                continue;
            }

            var choice = new EnumChoice(value, LibraryRowProjector.Words(value));
            if (EqualityComparer<TEnum>.Default.Equals(value, notStated))
            {
                first = choice;
            }
            else
            {
                choices.Add(choice);
            }
        }

        choices.Sort((left, right) => string.Compare(left.Label, right.Label, StringComparison.CurrentCultureIgnoreCase));
        if (first is not null)
        {
            choices.Insert(0, first);
        }

        return choices;
    }

    /// <inheritdoc />
    public override string ToString() => Label;
}
