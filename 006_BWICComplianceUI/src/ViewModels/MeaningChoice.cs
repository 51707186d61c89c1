using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// One answer to "what does this service material name mean": a material, that the name is not
/// the service's material at all, or that what is recorded for it should be cleared.
/// </summary>
/// <remarks>
/// Bound through <see cref="Key"/>, so the answer is a plain string on the row. A material's key is
/// its enum name; <c>"not-the-service"</c> and <c>"clear"</c> are reserved for the two answers that
/// are not materials.
/// </remarks>
public sealed class MeaningChoice
{
    /// <summary>The key of the answer that rules the name out as the service's material.</summary>
    public const string NotTheServiceKey = "not-the-service";

    /// <summary>The key of the answer that clears what is recorded for the name.</summary>
    public const string ClearKey = "clear";

    /// <summary>Initializes a new instance of the <see cref="MeaningChoice"/> class.</summary>
    public MeaningChoice(string key, string label)
    {
        Key = key ?? throw new ArgumentNullException(nameof(key));
        Label = label ?? string.Empty;
    }

    /// <summary>The answer as the row stores it.</summary>
    public string Key { get; }

    /// <summary>The answer in words.</summary>
    public string Label { get; }

    /// <summary>
    /// Every material in <paramref name="materials"/> but "not stated" (which is no answer), in the
    /// order given, then the two answers that are not materials.
    /// </summary>
    public static IReadOnlyList<MeaningChoice> For(IReadOnlyList<EnumChoice> materials)
    {
        ArgumentNullException.ThrowIfNull(materials);

        var meanings = new List<MeaningChoice>(materials.Count + 2);
        foreach (EnumChoice choice in materials)
        {
            if (choice.Value is ServiceMaterial material && KeyFor(material) is { } key)
            {
                meanings.Add(new MeaningChoice(key, choice.Label));
            }
        }

        meanings.Add(new MeaningChoice(NotTheServiceKey, "Not the service's material"));
        meanings.Add(new MeaningChoice(ClearKey, "Clear what is recorded"));
        return meanings;
    }

    /// <summary>The key of <paramref name="material"/>, or null for a material not stated.</summary>
    public static string? KeyFor(ServiceMaterial material)
        => material == ServiceMaterial.Unknown ? null : material.ToString();

    /// <summary>
    /// The material <paramref name="key"/> stands for; not stated for no key, a reserved key, or a
    /// key that names no material.
    /// </summary>
    public static ServiceMaterial MaterialFor(string? key)
    {
        if (string.IsNullOrWhiteSpace(key)
            || string.Equals(key, NotTheServiceKey, StringComparison.Ordinal)
            || string.Equals(key, ClearKey, StringComparison.Ordinal))
        {
            return ServiceMaterial.Unknown;
        }

        // Only a declared name is read: Enum.TryParse would also accept a number.
        return Enum.IsDefined(typeof(ServiceMaterial), key) && Enum.TryParse(key, false, out ServiceMaterial material)
            ? material
            : ServiceMaterial.Unknown;
    }
}
