// A plain stand-in for Revit's API (Autodesk.Revit.DB.ExternalDefinition): only the members the add-in calls.
using System;

namespace Autodesk.Revit.DB;

/// <summary>The definition of a shared parameter, held in a shared-parameter file.</summary>
public class ExternalDefinition : Definition
{
    internal ExternalDefinition(string name, ForgeTypeId dataType, Guid guid, bool visible, string description, bool userModifiable)
        : base(name, dataType)
    {
        Guid = guid;
        Visible = visible;
        Description = description;
        UserModifiable = userModifiable;
    }

    /// <summary>The parameter's identity in every project it is bound to.</summary>
    internal Guid Guid { get; }

    internal bool Visible { get; }

    internal string Description { get; }

    internal bool UserModifiable { get; }
}
