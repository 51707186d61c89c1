// A plain stand-in for Revit's API (Autodesk.Revit.Attributes.RegenerationAttribute): only the members the add-in calls.
using System;

namespace Autodesk.Revit.Attributes;

/// <summary>Says when the model is regenerated during an external command.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class RegenerationAttribute : Attribute
{
    /// <summary>The attribute for <paramref name="option"/>.</summary>
    public RegenerationAttribute(RegenerationOption option)
    {
        Option = option;
    }

    /// <summary>When the model is regenerated.</summary>
    public RegenerationOption Option { get; }
}
