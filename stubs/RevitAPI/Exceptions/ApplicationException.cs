// A plain stand-in for Revit's API (Autodesk.Revit.Exceptions.ApplicationException): only the members the add-in calls.
namespace Autodesk.Revit.Exceptions;

/// <summary>The base of the exceptions Revit's API throws when it refuses a call.</summary>
public class ApplicationException : System.ApplicationException
{
    /// <summary>An exception with <paramref name="message"/>.</summary>
    public ApplicationException(string message)
        : base(message)
    {
    }
}
