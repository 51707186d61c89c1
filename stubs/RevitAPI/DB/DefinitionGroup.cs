// A plain stand-in for Revit's API (Autodesk.Revit.DB.DefinitionGroup): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>A named group of shared-parameter definitions.</summary>
public class DefinitionGroup
{
    internal DefinitionGroup(DefinitionFile file, int id, string name)
    {
        Id = id;
        Name = name;
        Definitions = new Definitions(file);
    }

    /// <summary>The definitions in the group.</summary>
    public Definitions Definitions { get; }

    /// <summary>The group's name.</summary>
    internal string Name { get; }

    /// <summary>The group's number in the file.</summary>
    internal int Id { get; }
}
