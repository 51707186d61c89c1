// A plain stand-in for Revit's API (Autodesk.Revit.DB.ElementType): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>The type of an element: shared by every instance of it, with its own (type) parameters.</summary>
public class ElementType : Element
{
    internal ElementType(Document document, ElementId id, string uniqueId, string name, string familyName)
        : base(document, id, uniqueId, name)
    {
        FamilyName = familyName;
    }

    /// <summary>The name of the family the type belongs to ("Basic Wall", "Pipe Types").</summary>
    public string FamilyName { get; }
}
