// A plain stand-in for Revit's API (Autodesk.Revit.DB.MEPModel): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>The MEP side of a family instance: its connectors.</summary>
public class MEPModel
{
    internal MEPModel(ConnectorManager connectorManager)
    {
        ConnectorManager = connectorManager;
    }

    /// <summary>The instance's connectors.</summary>
    public ConnectorManager ConnectorManager { get; }
}
