// A plain stand-in for Revit's API (Autodesk.Revit.DB.ExternalDefinitionCreationOptions): only the members the add-in calls.
using System;

namespace Autodesk.Revit.DB;

/// <summary>What a new shared parameter is to be: name, data type, identity and flags.</summary>
public class ExternalDefinitionCreationOptions : IDisposable
{
    /// <summary>Options for a parameter called <paramref name="name"/> of data type <paramref name="dataType"/>.</summary>
    public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType)
    {
        Name = name ?? throw new ArgumentNullException(nameof(name));
        DataType = dataType ?? throw new ArgumentNullException(nameof(dataType));
    }

    /// <summary>The parameter's identity; an empty GUID means a new one is made.</summary>
    public Guid GUID { get; set; }

    /// <summary>Whether the parameter is shown.</summary>
    public bool Visible { get; set; } = true;

    /// <summary>Whether the user can edit its value.</summary>
    public bool UserModifiable { get; set; } = true;

    /// <summary>The tooltip text.</summary>
    public string Description { get; set; } = string.Empty;

    internal string Name { get; }

    internal ForgeTypeId DataType { get; }

    public void Dispose()
    {
    }
}
