// A plain stand-in for Revit's API (Autodesk.Revit.DB.Parameter): only the members the add-in calls.
using System;
using System.Globalization;

namespace Autodesk.Revit.DB;

/// <summary>
/// One parameter of an element, holding its value in memory. Lengths are held in feet. A write
/// (<see cref="Set(string)"/>) needs an open transaction, and rolling that transaction back undoes it.
/// </summary>
public class Parameter
{
    private string? _text;
    private double _number;
    private int _integer;
    private ElementId _element = ElementId.InvalidElementId;

    internal Parameter(Element element, Definition definition, StorageType storageType, bool isReadOnly, BuiltInParameter builtIn)
    {
        Element = element;
        Definition = definition;
        StorageType = storageType;
        IsReadOnly = isReadOnly;
        BuiltIn = builtIn;
    }

    /// <summary>The parameter's name and data type.</summary>
    public Definition Definition { get; }

    /// <summary>How the value is stored.</summary>
    public StorageType StorageType { get; }

    /// <summary>Whether the value cannot be written.</summary>
    public bool IsReadOnly { get; }

    /// <summary>Whether a value has been given.</summary>
    public bool HasValue { get; private set; }

    /// <summary>The element the parameter belongs to.</summary>
    internal Element Element { get; }

    /// <summary>Which built-in parameter this is, or INVALID for a named one.</summary>
    internal BuiltInParameter BuiltIn { get; }

    /// <summary>The text, for a text parameter; otherwise null.</summary>
    public string? AsString() => StorageType == StorageType.String ? _text : null;

    /// <summary>The number (a length in feet), for a double parameter; otherwise 0.</summary>
    public double AsDouble() => StorageType == StorageType.Double ? _number : 0d;

    /// <summary>The whole number (1 or 0 for Yes/No), for an integer parameter; otherwise 0.</summary>
    public int AsInteger() => StorageType == StorageType.Integer ? _integer : 0;

    /// <summary>The element referred to, for an element-id parameter; otherwise the invalid id.</summary>
    public ElementId AsElementId() => StorageType == StorageType.ElementId ? _element : ElementId.InvalidElementId;

    /// <summary>The value as Revit would show it, or null when there is none.</summary>
    public string? AsValueString()
    {
        if (!HasValue)
        {
            return null;
        }
        var spec = Definition.GetDataType();
        switch (StorageType)
        {
            case StorageType.String:
                return _text;
            case StorageType.Integer:
                return spec == SpecTypeId.Boolean.YesNo
                    ? (_integer == 0 ? "No" : "Yes")
                    : _integer.ToString(CultureInfo.InvariantCulture);
            case StorageType.Double:
                return spec == SpecTypeId.Length
                    ? (_number * 304.8).ToString("0.##", CultureInfo.InvariantCulture) + " mm"
                    : _number.ToString("0.######", CultureInfo.InvariantCulture);
            case StorageType.ElementId:
                return _element == ElementId.InvalidElementId ? null : Element.Document.GetElement(_element)?.Name;
            default:
                return null;
        }
    }

    /// <summary>
    /// Writes text into a text parameter. False when the parameter is read-only or does not hold text;
    /// throws when no transaction is open on the document.
    /// </summary>
    public bool Set(string value)
    {
        if (IsReadOnly || StorageType != StorageType.String)
        {
            return false;
        }
        var (text, had) = (_text, HasValue);
        Element.Document.RecordChange(() =>
        {
            _text = text;
            HasValue = had;
        });
        _text = value ?? string.Empty;
        HasValue = true;
        return true;
    }

    /// <summary>Gives the parameter its value while the model file is read (no transaction).</summary>
    internal void Assign(object value)
    {
        switch (StorageType)
        {
            case StorageType.String:
                _text = (string)value;
                break;
            case StorageType.Double:
                _number = (double)value;
                break;
            case StorageType.Integer:
                _integer = (int)value;
                break;
            case StorageType.ElementId:
                _element = (ElementId)value;
                break;
            default:
                throw new InvalidOperationException("A parameter with no storage holds no value.");
        }
        HasValue = true;
    }

    /// <summary>How a parameter of the given data type stores its value.</summary>
    internal static StorageType StorageOf(ForgeTypeId spec)
    {
        if (spec == SpecTypeId.Length || spec == SpecTypeId.Number)
        {
            return StorageType.Double;
        }
        if (spec == SpecTypeId.Boolean.YesNo || spec == SpecTypeId.Integer)
        {
            return StorageType.Integer;
        }
        return spec == SpecTypeId.Reference ? StorageType.ElementId : StorageType.String;
    }
}
