namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// The product card at the head of the Help window: what the product is, which build this is,
/// and the Revit it was built for and runs in.
/// </summary>
public sealed class ProductSummary
{
    /// <param name="name">The product's name.</param>
    /// <param name="positioning">What the product does, in a sentence.</param>
    /// <param name="buildVersion">This build's version.</param>
    /// <param name="builtForRevit">The Revit release the build targets.</param>
    /// <param name="runningRevit">The Revit release it is running in.</param>
    public ProductSummary(string name, string positioning, string buildVersion, string builtForRevit, string runningRevit)
    {
        // Nulls become empty, so a bound line never shows a null and the report never prints one.
        Name = name ?? string.Empty;
        Positioning = positioning ?? string.Empty;
        BuildVersion = buildVersion ?? string.Empty;
        BuiltForRevit = builtForRevit ?? string.Empty;
        RunningRevit = runningRevit ?? string.Empty;
    }

    /// <summary>The product's name.</summary>
    public string Name { get; }

    /// <summary>What the product does, in a sentence.</summary>
    public string Positioning { get; }

    /// <summary>This build's version.</summary>
    public string BuildVersion { get; }

    /// <summary>The Revit release the build targets.</summary>
    public string BuiltForRevit { get; }

    /// <summary>The Revit release it is running in.</summary>
    public string RunningRevit { get; }

    /// <summary>
    /// The build and the two Revit releases on one line, for example "Version 1.2.0 · built for
    /// Revit 2025 · running in Revit 2025".
    /// </summary>
    public string VersionLine =>
        "Version " + BuildVersion + "  ·  built for Revit " + BuiltForRevit + "  ·  running in Revit " + RunningRevit;
}
