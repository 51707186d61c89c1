// A plain stand-in for Revit's API (Autodesk.Revit.DB.Binding): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>How a project parameter is attached to elements.</summary>
public abstract class Binding
{
    internal Binding()
    {
    }
}
