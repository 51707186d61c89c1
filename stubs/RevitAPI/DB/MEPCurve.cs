// A plain stand-in for Revit's API (Autodesk.Revit.DB.MEPCurve): only the members the add-in calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>A straight run of service (pipe, duct, cable tray, conduit) along its location line, with a connector at each end.</summary>
public abstract class MEPCurve : Element
{
    internal MEPCurve(Document document, ElementId id, string uniqueId, string name)
        : base(document, id, uniqueId, name)
    {
    }

    /// <summary>The connectors at the two ends.</summary>
    internal List<Connector> Connectors { get; } = new();
}
