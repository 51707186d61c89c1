// A plain stand-in for Revit's API (Autodesk.Revit.ApplicationServices.Application): only the members the add-in calls.
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.ApplicationServices;

/// <summary>
/// The Revit session: its version, its user and its shared-parameter file. Documents are opened in it
/// (<see cref="Document.Open"/>), and the events of the session start here.
/// </summary>
public class Application
{
    /// <summary>A session of Revit <paramref name="versionNumber"/> (for example "2025").</summary>
    public Application(string versionNumber)
    {
        if (string.IsNullOrWhiteSpace(versionNumber))
        {
            throw new ArgumentException("A Revit session needs a version number.", nameof(versionNumber));
        }
        VersionNumber = versionNumber;
        Create = new Autodesk.Revit.Creation.Application();
        ControlledApplication = new ControlledApplication(this);
    }

    /// <summary>The Revit release, for example "2025".</summary>
    public string VersionNumber { get; }

    /// <summary>The name of the user signed in to Revit: the login name of this machine's user.</summary>
    public string Username => Environment.UserName;

    /// <summary>The path of the shared-parameter file; empty until one is set.</summary>
    public string SharedParametersFilename { get; set; } = string.Empty;

    /// <summary>Makes category sets and bindings.</summary>
    public Autodesk.Revit.Creation.Application Create { get; }

    /// <summary>
    /// Reads the file at <see cref="SharedParametersFilename"/>; null when no file is set or the file does not exist.
    /// </summary>
    public DefinitionFile? OpenSharedParameterFile() => DefinitionFile.Open(SharedParametersFilename);

    /// <summary>The same session as seen by an external application at start-up.</summary>
    internal ControlledApplication ControlledApplication { get; }

    /// <summary>Raised when a view of a document becomes the active one (reached through UIControlledApplication).</summary>
    internal event EventHandler<ViewActivatedEventArgs>? ViewActivated;

    internal void RaiseViewActivated(object sender, ViewActivatedEventArgs e) => ViewActivated?.Invoke(sender, e);
}
