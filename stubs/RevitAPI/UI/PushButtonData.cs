// A plain stand-in for Revit's API (Autodesk.Revit.UI.PushButtonData): only the members the add-in calls.
using System;

namespace Autodesk.Revit.UI;

/// <summary>What a push button is made from: the external command it runs and, optionally, its availability class.</summary>
public class PushButtonData : RibbonItemData
{
    /// <summary>
    /// A button called <paramref name="name"/>, captioned <paramref name="text"/>, that runs the
    /// <see cref="IExternalCommand"/> class <paramref name="className"/> (full name) of the assembly at
    /// <paramref name="assemblyName"/> (a path).
    /// </summary>
    public PushButtonData(string name, string text, string assemblyName, string className)
        : base(name, text)
    {
        if (string.IsNullOrWhiteSpace(assemblyName))
        {
            throw new ArgumentException("A push button needs the path of its command's assembly.", nameof(assemblyName));
        }
        if (string.IsNullOrWhiteSpace(className))
        {
            throw new ArgumentException("A push button needs its command's class name.", nameof(className));
        }
        AssemblyName = assemblyName;
        ClassName = className;
    }

    /// <summary>The path of the assembly that holds the command class.</summary>
    public string AssemblyName { get; }

    /// <summary>The full name of the command class.</summary>
    public string ClassName { get; }

    /// <summary>
    /// The full name of an <see cref="IExternalCommandAvailability"/> class in the same assembly that says when the
    /// button is enabled; empty when it is enabled whenever a document is open, as in Revit.
    /// </summary>
    public string AvailabilityClassName { get; set; } = string.Empty;
}
