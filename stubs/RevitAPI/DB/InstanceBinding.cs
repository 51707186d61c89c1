// A plain stand-in for Revit's API (Autodesk.Revit.DB.InstanceBinding): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A binding that gives the parameter to every instance (not type) of its categories.</summary>
public class InstanceBinding : ElementBinding
{
    /// <summary>A binding to the categories in <paramref name="categories"/> (a copy is kept).</summary>
    internal InstanceBinding(CategorySet categories)
        : base(categories?.Copy() ?? new CategorySet())
    {
    }
}
