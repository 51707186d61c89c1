// A plain stand-in for Revit's API (Autodesk.Revit.DB.FamilySymbol): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A type of a loadable family.</summary>
public class FamilySymbol : ElementType
{
    internal FamilySymbol(Document document, ElementId id, string uniqueId, string name, Family family)
        : base(document, id, uniqueId, name, family.Name)
    {
        Family = family;
    }

    /// <summary>The family the type belongs to.</summary>
    public Family Family { get; }
}
