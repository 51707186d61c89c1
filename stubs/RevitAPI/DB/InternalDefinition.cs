// A plain stand-in for Revit's API (Autodesk.Revit.DB.InternalDefinition): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>The definition of a parameter held in the document: a built-in one, or one the model file names.</summary>
public class InternalDefinition : Definition
{
    internal InternalDefinition(string name, ForgeTypeId dataType, BuiltInParameter builtIn)
        : base(name, dataType)
    {
        BuiltIn = builtIn;
    }

    /// <summary>Which built-in parameter this defines, or INVALID.</summary>
    internal BuiltInParameter BuiltIn { get; }
}
