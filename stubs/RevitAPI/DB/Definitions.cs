// A plain stand-in for Revit's API (Autodesk.Revit.DB.Definitions): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>The definitions of one group of a shared-parameter file.</summary>
public class Definitions
{
    private readonly DefinitionFile _file;
    private readonly List<ExternalDefinition> _definitions = new();

    internal Definitions(DefinitionFile file)
    {
        _file = file;
    }

    /// <summary>The definition called <paramref name="name"/>, or null.</summary>
    public Definition? this[string name] => _definitions.Find(definition => string.Equals(definition.Name, name, StringComparison.Ordinal));

    /// <summary>Makes a new shared parameter and writes it to the file; a name or GUID the file already holds is refused.</summary>
    public Definition Create(ExternalDefinitionCreationOptions options)
    {
        if (options is null)
        {
            throw new ArgumentNullException(nameof(options));
        }
        if (string.IsNullOrWhiteSpace(options.Name))
        {
            throw new Autodesk.Revit.Exceptions.ArgumentException("A shared parameter needs a name.");
        }
        var guid = options.GUID == Guid.Empty ? Guid.NewGuid() : options.GUID;
        foreach (var group in _file.Groups.All)
        {
            foreach (var held in group.Definitions._definitions)
            {
                if (held.Guid == guid || (ReferenceEquals(group.Definitions, this) && held.Name == options.Name))
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException($"The shared-parameter file already holds '{held.Name}' ({held.Guid:D}).");
                }
            }
        }
        var definition = new ExternalDefinition(options.Name, options.DataType, guid, options.Visible, options.Description ?? string.Empty, options.UserModifiable);
        _definitions.Add(definition);
        _file.Save();
        return definition;
    }

    internal IReadOnlyList<ExternalDefinition> All => _definitions;

    internal void Add(ExternalDefinition definition) => _definitions.Add(definition);
}
