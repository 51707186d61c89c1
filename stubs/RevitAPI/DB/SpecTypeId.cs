// A plain stand-in for Revit's API (Autodesk.Revit.DB.SpecTypeId): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>The data types a parameter can hold.</summary>
public static class SpecTypeId
{
    /// <summary>A length (stored in feet).</summary>
    public static ForgeTypeId Length { get; } = new("autodesk.spec.aec:length-2.0.0");

    /// <summary>A plain number with no unit (used by model files).</summary>
    internal static ForgeTypeId Number { get; } = new("autodesk.spec:spec.double-2.0.0");

    /// <summary>A whole number (used by model files).</summary>
    internal static ForgeTypeId Integer { get; } = new("autodesk.spec:spec.int64-2.0.0");

    /// <summary>A reference to another element (used by model files).</summary>
    internal static ForgeTypeId Reference { get; } = new(string.Empty);

    /// <summary>Text specs.</summary>
    public static class String
    {
        /// <summary>Plain text.</summary>
        public static ForgeTypeId Text { get; } = new("autodesk.spec:spec.string-2.0.0");
    }

    /// <summary>Yes/No specs.</summary>
    public static class Boolean
    {
        /// <summary>Yes or No, stored as an integer (0 is No).</summary>
        public static ForgeTypeId YesNo { get; } = new("autodesk.spec:spec.bool-1.0.0");
    }
}
