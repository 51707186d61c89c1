// A plain stand-in for Revit's API (Autodesk.Revit.DB.ElementBinding): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A binding of a parameter to the elements of some categories.</summary>
public abstract class ElementBinding : Binding
{
    internal ElementBinding(CategorySet categories)
    {
        Categories = categories ?? new CategorySet();
    }

    /// <summary>The categories whose elements get the parameter.</summary>
    public CategorySet Categories { get; }
}
