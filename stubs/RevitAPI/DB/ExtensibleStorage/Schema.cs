// A plain stand-in for Revit's API (Autodesk.Revit.DB.ExtensibleStorage.Schema): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExtensibleStorage;

/// <summary>
/// The layout of data an add-in stores on elements: named fields of simple types. A finished schema is
/// registered for the session (the process), and <see cref="Lookup"/> finds it by its GUID.
/// </summary>
public class Schema
{
    private static readonly Dictionary<Guid, Schema> Registered = new();
    private readonly Dictionary<string, Field> _fields;

    private Schema(Guid guid, string name, string vendorId, AccessLevel readAccess, AccessLevel writeAccess, Dictionary<string, Field> fields)
    {
        GUID = guid;
        SchemaName = name;
        VendorId = vendorId;
        ReadAccessLevel = readAccess;
        WriteAccessLevel = writeAccess;
        _fields = fields;
    }

    internal Guid GUID { get; }

    internal string SchemaName { get; }

    internal string VendorId { get; }

    internal AccessLevel ReadAccessLevel { get; }

    internal AccessLevel WriteAccessLevel { get; }

    /// <summary>The schema registered with <paramref name="guid"/> this session, or null.</summary>
    public static Schema? Lookup(Guid guid)
    {
        lock (Registered)
        {
            return Registered.TryGetValue(guid, out var schema) ? schema : null;
        }
    }

    /// <summary>The field called <paramref name="name"/>, or null.</summary>
    public Field? GetField(string name) => name is not null && _fields.TryGetValue(name, out var field) ? field : null;

    /// <summary>
    /// Registers a schema for the session. A GUID can be registered once; a second registration of it gets the
    /// schema already registered, so two callers racing past <see cref="Lookup"/> share one.
    /// </summary>
    internal static Schema Register(Guid guid, string name, string vendorId, AccessLevel readAccess, AccessLevel writeAccess, Dictionary<string, Field> fields)
    {
        lock (Registered)
        {
            if (!Registered.TryGetValue(guid, out var schema))
            {
                schema = new Schema(guid, name, vendorId, readAccess, writeAccess, fields);
                Registered.Add(guid, schema);
            }
            return schema;
        }
    }
}
