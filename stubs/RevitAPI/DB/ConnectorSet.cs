// A plain stand-in for Revit's API (Autodesk.Revit.DB.ConnectorSet): only the members the add-in calls.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>A set of connectors, enumerated as objects.</summary>
public class ConnectorSet : IEnumerable
{
    private readonly List<Connector> _connectors;

    internal ConnectorSet(IEnumerable<Connector> connectors)
    {
        _connectors = new List<Connector>(connectors);
    }

    public IEnumerator GetEnumerator() => _connectors.GetEnumerator();
}
