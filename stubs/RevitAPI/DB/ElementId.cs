// A plain stand-in for Revit's API (Autodesk.Revit.DB.ElementId): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>The id of an element within its document; a category's id is its <see cref="BuiltInCategory"/> value.</summary>
public class ElementId
{
    /// <summary>The id from its value.</summary>
    public ElementId(long id)
    {
        Value = id;
    }

    /// <summary>The id no element has (-1).</summary>
    public static ElementId InvalidElementId => new(-1);

    /// <summary>The id's value.</summary>
    public long Value { get; }

    public static bool operator ==(ElementId? left, ElementId? right) =>
        ReferenceEquals(left, right) || (left is not null && right is not null && left.Value == right.Value);

    public static bool operator !=(ElementId? left, ElementId? right) => !(left == right);

    public override bool Equals(object? obj) => obj is ElementId other && other.Value == Value;

    public override int GetHashCode() => Value.GetHashCode();

    /// <summary>The value, as Revit prints an id.</summary>
    public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
