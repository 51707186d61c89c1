using System;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Revit.Versioning;

/// <summary>
/// Version-specific Revit API behaviour. BWIC Compliance supports Revit 2024
/// to 2027, and each release has its own adapter; the calls that may differ
/// between releases live here.
///
/// Create one with <see cref="RevitVersionAdapterFactory"/>. The concrete types
/// are private to this assembly; the rest of the plug-in holds an
/// <see cref="IRevitVersionAdapter"/>.
/// </summary>
internal abstract class RevitVersionAdapterBase : IRevitVersionAdapter
{
    /// <summary>Millimetres in one internal foot.</summary>
    private const double MillimetresPerFoot = 304.8;

    /// <inheritdoc/>
    public abstract int RevitMajorVersion { get; }

    /// <inheritdoc/>
    public abstract bool IsNetCoreRuntime { get; }

    /// <inheritdoc/>
    public abstract string RuntimeMoniker { get; }

    // ---- elements -------------------------------------------------------

    /// <inheritdoc/>
    public long GetElementIdValue(ElementId id)
    {
        // A null id fails here with the parameter name, rather than as a NullReferenceException
        // from the property read.
        ArgumentNullException.ThrowIfNull(id);
        // The full 64-bit value is returned unchanged, so callers keep a long and never narrow it
        // to an int.
        return id.Value;
    }

    /// <inheritdoc/>
    public ElementId CreateElementId(long value)
    {
        // Pairs with GetElementIdValue: CreateElementId(GetElementIdValue(id)) gives an id with
        // the same value.
        return new ElementId(value);
    }

    /// <inheritdoc/>
    public string GetBuiltInCategoryName(long categoryId)
    {
        // Casting any long to the enum always succeeds, so an id that names no built-in category
        // still produces a value here.
        var builtIn = (BuiltInCategory)categoryId;
        // IsDefined filters those out: an undefined value returns null rather than a bare number
        // written as text.
        return Enum.IsDefined(typeof(BuiltInCategory), builtIn) ? builtIn.ToString() : null;
    }

    // ---- units ----------------------------------------------------------

    /// <inheritdoc/>
    public double LengthToMillimetres(double internalUnits)
    {
        // Internal lengths are feet, so 2.5 becomes 2.5 × 304.8 = 762 mm. No rounding is applied,
        // and NaN or infinity passes straight through.
        return internalUnits * MillimetresPerFoot;
    }

    /// <inheritdoc/>
    public double MillimetresToLength(double millimetres)
    {
        // The inverse of LengthToMillimetres: 1000 mm / 304.8 ≈ 3.2808 internal units.
        return millimetres / MillimetresPerFoot;
    }

    // ---- user interface -------------------------------------------------

    /// <inheritdoc/>
    public virtual IntPtr GetMainWindowHandle(UIApplication application)
    {
        // Virtual, so a single release's adapter can replace how the handle is obtained.
        ArgumentNullException.ThrowIfNull(application);
        return application.MainWindowHandle;
    }
}

/// <summary>BWIC Compliance on Revit 2024 (.NET Framework 4.8).</summary>
internal sealed class Revit2024Adapter : RevitVersionAdapterBase
{
    /// <summary>
    /// Must match the year that the factory's switch maps to this class.
    /// </summary>
    public override int RevitMajorVersion => 2024;

    /// <summary>
    /// Revit 2024 is the only supported release that answers false here.
    /// </summary>
    public override bool IsNetCoreRuntime => false;

    /// <summary>
    /// Descriptive text only; nothing in these files branches on it.
    /// </summary>
    public override string RuntimeMoniker => ".NET Framework 4.8";
}

/// <summary>BWIC Compliance on Revit 2025 (.NET 8).</summary>
internal sealed class Revit2025Adapter : RevitVersionAdapterBase
{
    /// <summary>
    /// Must match the 2025 arm of the factory's switch.
    /// </summary>
    public override int RevitMajorVersion => 2025;

    public override bool IsNetCoreRuntime => true;

    public override string RuntimeMoniker => ".NET 8";
}

/// <summary>BWIC Compliance on Revit 2026 (.NET 8).</summary>
internal sealed class Revit2026Adapter : RevitVersionAdapterBase
{
    /// <summary>
    /// Must match the 2026 arm of the factory's switch.
    /// </summary>
    public override int RevitMajorVersion => 2026;

    public override bool IsNetCoreRuntime => true;

    public override string RuntimeMoniker => ".NET 8";
}

/// <summary>BWIC Compliance on Revit 2027, which moves to .NET 10.</summary>
internal sealed class Revit2027Adapter : RevitVersionAdapterBase
{
    /// <summary>
    /// Must match the 2027 arm of the factory's switch.
    /// </summary>
    public override int RevitMajorVersion => 2027;

    public override bool IsNetCoreRuntime => true;

    public override string RuntimeMoniker => ".NET 10";
}
