// A plain stand-in for Revit's API (Autodesk.Revit.DB.ForgeTypeId): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>An identifier of a spec (data type) or parameter group, compared by its text.</summary>
public class ForgeTypeId
{
    internal ForgeTypeId(string typeId)
    {
        TypeId = typeId ?? string.Empty;
    }

    /// <summary>The identifier's text.</summary>
    internal string TypeId { get; }

    public static bool operator ==(ForgeTypeId? left, ForgeTypeId? right) =>
        ReferenceEquals(left, right) || (left is not null && right is not null && left.TypeId == right.TypeId);

    public static bool operator !=(ForgeTypeId? left, ForgeTypeId? right) => !(left == right);

    public override bool Equals(object? obj) => obj is ForgeTypeId other && other.TypeId == TypeId;

    public override int GetHashCode() => TypeId.GetHashCode();

    public override string ToString() => TypeId;
}
