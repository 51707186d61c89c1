// A plain stand-in for Revit's API (Autodesk.Revit.DB.ConnectorManager): only the members the add-in calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>The connectors of one element.</summary>
public class ConnectorManager
{
    private readonly List<Connector> _connectors;

    internal ConnectorManager(List<Connector> connectors)
    {
        _connectors = connectors;
    }

    /// <summary>Every connector of the element.</summary>
    public ConnectorSet Connectors => new(_connectors);
}
