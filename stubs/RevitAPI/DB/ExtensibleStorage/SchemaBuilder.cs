// A plain stand-in for Revit's API (Autodesk.Revit.DB.ExtensibleStorage.SchemaBuilder): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExtensibleStorage;

/// <summary>Builds a schema: its name, vendor, access levels and fields, then <see cref="Finish"/> registers it.</summary>
public class SchemaBuilder
{
    private readonly Guid _guid;
    private readonly Dictionary<string, Field> _fields = new(StringComparer.Ordinal);
    private string _name = string.Empty;
    private string _vendorId = string.Empty;
    private AccessLevel _readAccess = AccessLevel.Public;
    private AccessLevel _writeAccess = AccessLevel.Public;

    /// <summary>A builder for the schema with id <paramref name="guid"/>.</summary>
    public SchemaBuilder(Guid guid)
    {
        _guid = guid;
    }

    /// <summary>Names the schema.</summary>
    public SchemaBuilder SetSchemaName(string schemaName)
    {
        if (string.IsNullOrWhiteSpace(schemaName))
        {
            throw new Autodesk.Revit.Exceptions.ArgumentException("A schema needs a name.");
        }
        _name = schemaName;
        return this;
    }

    /// <summary>Says which vendor's add-ins own the schema (the VendorId of their manifest).</summary>
    public SchemaBuilder SetVendorId(string vendorId)
    {
        if (string.IsNullOrWhiteSpace(vendorId))
        {
            throw new Autodesk.Revit.Exceptions.ArgumentException("A vendor id cannot be blank.");
        }
        _vendorId = vendorId;
        return this;
    }

    /// <summary>Who may read the schema's entities.</summary>
    public SchemaBuilder SetReadAccessLevel(AccessLevel readAccessLevel)
    {
        _readAccess = readAccessLevel;
        return this;
    }

    /// <summary>Who may write the schema's entities.</summary>
    public SchemaBuilder SetWriteAccessLevel(AccessLevel writeAccessLevel)
    {
        _writeAccess = writeAccessLevel;
        return this;
    }

    /// <summary>Adds a field holding one value of <paramref name="fieldType"/>; a name already used is refused.</summary>
    public void AddSimpleField(string fieldName, Type fieldType)
    {
        if (string.IsNullOrWhiteSpace(fieldName))
        {
            throw new Autodesk.Revit.Exceptions.ArgumentException("A field needs a name.");
        }
        if (_fields.ContainsKey(fieldName))
        {
            throw new Autodesk.Revit.Exceptions.ArgumentException($"The schema already has a field called '{fieldName}'.");
        }
        _fields.Add(fieldName, new Field(fieldName, fieldType ?? throw new ArgumentNullException(nameof(fieldType))));
    }

    /// <summary>Registers the schema; Vendor access needs a vendor id.</summary>
    public Schema Finish()
    {
        if (_name.Length == 0)
        {
            throw new Autodesk.Revit.Exceptions.ApplicationException("The schema has no name.");
        }
        if ((_readAccess == AccessLevel.Vendor || _writeAccess == AccessLevel.Vendor) && _vendorId.Length == 0)
        {
            throw new Autodesk.Revit.Exceptions.ApplicationException("A schema with vendor access needs a vendor id.");
        }
        return Schema.Register(_guid, _name, _vendorId, _readAccess, _writeAccess, new Dictionary<string, Field>(_fields, StringComparer.Ordinal));
    }
}
