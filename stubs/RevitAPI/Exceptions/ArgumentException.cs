// A plain stand-in for Revit's API (Autodesk.Revit.Exceptions.ArgumentException): only the members the add-in calls.
namespace Autodesk.Revit.Exceptions;

/// <summary>Thrown when Revit refuses an argument, for example a ribbon tab name that is already taken.</summary>
public class ArgumentException : ApplicationException
{
    /// <summary>An exception with <paramref name="message"/>.</summary>
    public ArgumentException(string message)
        : base(message)
    {
    }
}
