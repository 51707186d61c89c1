// A plain stand-in for Revit's API (Autodesk.Revit.DB.ExtensibleStorage.Entity): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExtensibleStorage;

/// <summary>The values of one schema's fields, set on an element with <see cref="Element.SetEntity"/>.</summary>
public class Entity
{
    private readonly Dictionary<string, object> _values = new(StringComparer.Ordinal);

    /// <summary>An entity of no schema, which is not valid.</summary>
    internal Entity()
    {
    }

    /// <summary>An empty entity of <paramref name="schema"/>.</summary>
    public Entity(Schema schema)
    {
        Schema = schema ?? throw new ArgumentNullException(nameof(schema));
    }

    internal Schema? Schema { get; }

    /// <summary>Whether the entity belongs to a schema.</summary>
    public bool IsValid() => Schema is not null;

    /// <summary>Sets a field; the field must exist, hold this type, and the value must not be null.</summary>
    public void Set<FieldType>(string fieldName, FieldType value)
    {
        var field = FieldOf(fieldName);
        if (field.ValueType != typeof(FieldType))
        {
            throw new Autodesk.Revit.Exceptions.ArgumentException($"The field '{fieldName}' holds {field.ValueType.Name}, not {typeof(FieldType).Name}.");
        }
        _values[fieldName] = value ?? throw new ArgumentNullException(nameof(value));
    }

    /// <summary>The value of a field; an unset text field reads as empty.</summary>
    public FieldType Get<FieldType>(string fieldName)
    {
        var field = FieldOf(fieldName);
        if (field.ValueType != typeof(FieldType))
        {
            throw new Autodesk.Revit.Exceptions.ArgumentException($"The field '{fieldName}' holds {field.ValueType.Name}, not {typeof(FieldType).Name}.");
        }
        if (_values.TryGetValue(fieldName, out var value))
        {
            return (FieldType)value;
        }
        return typeof(FieldType) == typeof(string) ? (FieldType)(object)string.Empty : default!;
    }

    /// <summary>A copy, so what an element holds changes only through <see cref="Element.SetEntity"/>.</summary>
    internal Entity Copy()
    {
        var copy = Schema is null ? new Entity() : new Entity(Schema);
        foreach (var pair in _values)
        {
            copy._values[pair.Key] = pair.Value;
        }
        return copy;
    }

    private Field FieldOf(string fieldName)
    {
        if (Schema is null)
        {
            throw new Autodesk.Revit.Exceptions.ApplicationException("The entity is not valid.");
        }
        return Schema.GetField(fieldName) ?? throw new Autodesk.Revit.Exceptions.ArgumentException($"The schema has no field called '{fieldName}'.");
    }
}
