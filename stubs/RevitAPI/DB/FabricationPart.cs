// A plain stand-in for Revit's API (Autodesk.Revit.DB.FabricationPart): only the members the add-in calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>A fabrication part (ductwork, pipework, hanger, containment): its connectors and its insulation.</summary>
public class FabricationPart : Element
{
    private readonly bool _straight;

    internal FabricationPart(Document document, ElementId id, string uniqueId, string name, bool straight, double insulationThickness, string insulationType)
        : base(document, id, uniqueId, name)
    {
        _straight = straight;
        InsulationThickness = insulationThickness;
        InsulationType = insulationType;
        ConnectorManager = new ConnectorManager(Connectors);
    }

    /// <summary>The part's connectors.</summary>
    public ConnectorManager ConnectorManager { get; }

    /// <summary>Whether the part is insulated.</summary>
    public bool HasInsulation => InsulationThickness > 0;

    /// <summary>The insulation's thickness, in feet (0 when there is none).</summary>
    public double InsulationThickness { get; }

    /// <summary>The name of the insulation (empty when there is none).</summary>
    public string InsulationType { get; }

    /// <summary>Whether the part is a straight.</summary>
    public bool IsAStraight() => _straight;

    internal List<Connector> Connectors { get; } = new();
}
