// A plain stand-in for Revit's API (Autodesk.Revit.Creation.Application): only the members the add-in calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Creation;

/// <summary>Makes the application-level objects a document does not own (category sets, bindings).</summary>
public class Application
{
    internal Application()
    {
    }

    /// <summary>An empty set of categories.</summary>
    public CategorySet NewCategorySet() => new CategorySet();

    /// <summary>A binding that gives a parameter to every instance of the categories in <paramref name="categories"/>.</summary>
    public InstanceBinding NewInstanceBinding(CategorySet categories) => new InstanceBinding(categories);
}
