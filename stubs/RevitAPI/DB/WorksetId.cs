// A plain stand-in for Revit's API (Autodesk.Revit.DB.WorksetId): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>The id of a workset within its document.</summary>
public class WorksetId
{
    internal WorksetId(int id)
    {
        IntegerValue = id;
    }

    /// <summary>The id's value.</summary>
    public int IntegerValue { get; }

    public override bool Equals(object? obj) => obj is WorksetId other && other.IntegerValue == IntegerValue;

    public override int GetHashCode() => IntegerValue;

    public override string ToString() => IntegerValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
