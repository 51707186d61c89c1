// A plain stand-in for Revit's API (Autodesk.Revit.DB.BindingMap): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>
/// The project parameters of a document: each definition with its binding. Inserting needs an open
/// transaction, and rolling that transaction back undoes it. A bound parameter appears on every instance
/// of the binding's categories, with no value until one is set.
/// </summary>
public class BindingMap
{
    private readonly Document _document;
    private readonly List<(Definition Definition, Binding Binding)> _entries = new();

    internal BindingMap(Document document)
    {
        _document = document;
    }

    /// <summary>The bindings, in the order they were made.</summary>
    internal IReadOnlyList<(Definition Definition, Binding Binding)> Entries => _entries;

    /// <summary>An iterator over the bindings as they are now.</summary>
    public DefinitionBindingMapIterator ForwardIterator() => new(new List<(Definition, Binding)>(_entries));

    /// <summary>Binds a parameter not yet in the project; false when a parameter of that name already is.</summary>
    public bool Insert(Definition key, Binding item, ForgeTypeId groupTypeId)
    {
        Check(key, item);
        if (IndexOf(key) >= 0)
        {
            return false;
        }
        _document.RecordChange(() => _entries.RemoveAt(_entries.FindIndex(entry => ReferenceEquals(entry.Definition, key))));
        _entries.Add((key, item));
        return true;
    }

    /// <summary>Binds a parameter, replacing the binding of one of that name already in the project.</summary>
    public bool ReInsert(Definition key, Binding item, ForgeTypeId groupTypeId)
    {
        Check(key, item);
        var index = IndexOf(key);
        if (index < 0)
        {
            return Insert(key, item, groupTypeId);
        }
        var previous = _entries[index];
        _document.RecordChange(() => _entries[_entries.FindIndex(entry => ReferenceEquals(entry.Definition, key))] = previous);
        // The project keeps the definition it already had, so values already set stay on the elements.
        _entries[index] = (previous.Definition, item);
        return true;
    }

    private void Check(Definition key, Binding item)
    {
        if (key is null)
        {
            throw new ArgumentNullException(nameof(key));
        }
        if (item is null)
        {
            throw new ArgumentNullException(nameof(item));
        }
    }

    private int IndexOf(Definition key) =>
        _entries.FindIndex(entry => ReferenceEquals(entry.Definition, key) || string.Equals(entry.Definition.Name, key.Name, StringComparison.Ordinal));
}
