// A plain stand-in for Revit's API (Autodesk.Revit.DB.ExtensibleStorage.Field): only the members the add-in calls.
using System;

namespace Autodesk.Revit.DB.ExtensibleStorage;

/// <summary>A field of a schema: a name and the type of value it holds.</summary>
public class Field
{
    internal Field(string name, Type valueType)
    {
        FieldName = name;
        ValueType = valueType;
    }

    internal string FieldName { get; }

    internal Type ValueType { get; }
}
