// A plain stand-in for Revit's API (Autodesk.Revit.DB.DefinitionBindingMapIterator): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>Walks the bindings of a project: <see cref="Key"/> is the definition, <see cref="Current"/> its binding.</summary>
public class DefinitionBindingMapIterator
{
    private readonly List<(Definition Definition, Binding Binding)> _entries;
    private int _index = -1;

    internal DefinitionBindingMapIterator(List<(Definition Definition, Binding Binding)> entries)
    {
        _entries = entries;
    }

    /// <summary>Moves to the next binding; false past the last.</summary>
    public bool MoveNext()
    {
        if (_index < _entries.Count)
        {
            _index++;
        }
        return _index < _entries.Count;
    }

    /// <summary>Goes back to before the first binding.</summary>
    public void Reset() => _index = -1;

    /// <summary>The binding at the current position.</summary>
    public object Current => At().Binding;

    /// <summary>The definition at the current position.</summary>
    public Definition Key => At().Definition;

    private (Definition Definition, Binding Binding) At()
    {
        if (_index < 0 || _index >= _entries.Count)
        {
            throw new Autodesk.Revit.Exceptions.ApplicationException("The iterator is not on a binding.");
        }
        return _entries[_index];
    }
}
