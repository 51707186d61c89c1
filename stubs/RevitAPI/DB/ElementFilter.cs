// A plain stand-in for Revit's API (Autodesk.Revit.DB.ElementFilter): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A test an element passes or not, for a <see cref="FilteredElementCollector"/>.</summary>
public abstract class ElementFilter
{
    internal ElementFilter()
    {
    }

    /// <summary>Whether <paramref name="element"/> passes.</summary>
    internal abstract bool Passes(Element element);
}
