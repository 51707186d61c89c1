using System;
using System.Collections.Generic;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// What recording the material answers did: one message per name recorded, and one per ticked
/// name that was not, saying why.
/// </summary>
public sealed class MaterialMapReport
{
    /// <summary>Initializes a new instance of the <see cref="MaterialMapReport"/> class.</summary>
    public MaterialMapReport(List<string> added, List<string> skipped)
    {
        Added = added ?? throw new ArgumentNullException(nameof(added));
        Skipped = skipped ?? throw new ArgumentNullException(nameof(skipped));
    }

    /// <summary>One message for each name whose answer was recorded.</summary>
    public IReadOnlyList<string> Added { get; }

    /// <summary>One message for each ticked name that was not recorded, saying why.</summary>
    public IReadOnlyList<string> Skipped { get; }

    /// <summary>True when anything was recorded, so the settings have to be saved.</summary>
    public bool WroteAnything => Added.Count > 0;
}
