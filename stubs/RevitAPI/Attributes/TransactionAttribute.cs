// A plain stand-in for Revit's API (Autodesk.Revit.Attributes.TransactionAttribute): only the members the add-in calls.
using System;

namespace Autodesk.Revit.Attributes;

/// <summary>Says how an external command's transactions are run.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class TransactionAttribute : Attribute
{
    /// <summary>The attribute for <paramref name="mode"/>.</summary>
    public TransactionAttribute(TransactionMode mode)
    {
        Mode = mode;
    }

    /// <summary>How the command's transactions are run.</summary>
    public TransactionMode Mode { get; }
}
