// A plain stand-in for Revit's API (Autodesk.Revit.DB.DefinitionGroups): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>The groups of a shared-parameter file.</summary>
public class DefinitionGroups
{
    private readonly DefinitionFile _file;
    private readonly List<DefinitionGroup> _groups = new();

    internal DefinitionGroups(DefinitionFile file)
    {
        _file = file;
    }

    /// <summary>The group called <paramref name="name"/>, or null.</summary>
    public DefinitionGroup? this[string name] => _groups.Find(group => string.Equals(group.Name, name, StringComparison.Ordinal));

    /// <summary>Makes a new group and writes it to the file; a name already used is refused.</summary>
    public DefinitionGroup Create(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new Autodesk.Revit.Exceptions.ArgumentException("A group needs a name.");
        }
        if (this[name] is not null)
        {
            throw new Autodesk.Revit.Exceptions.ArgumentException($"The shared-parameter file already has a group called '{name}'.");
        }
        var id = 1;
        foreach (var group in _groups)
        {
            id = Math.Max(id, group.Id + 1);
        }
        var created = Add(id, name);
        _file.Save();
        return created;
    }

    internal IReadOnlyList<DefinitionGroup> All => _groups;

    internal DefinitionGroup Add(int id, string name)
    {
        var group = new DefinitionGroup(_file, id, name);
        _groups.Add(group);
        return group;
    }
}
