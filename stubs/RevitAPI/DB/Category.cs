// A plain stand-in for Revit's API (Autodesk.Revit.DB.Category): only the members the add-in calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>One of Revit's categories, as a document holds it: its id is the <see cref="BuiltInCategory"/> value.</summary>
public class Category
{
    /// <summary>The names Revit shows for its categories.</summary>
    private static readonly Dictionary<BuiltInCategory, string> Names = new()
    {
        [BuiltInCategory.OST_Walls] = "Walls",
        [BuiltInCategory.OST_Windows] = "Windows",
        [BuiltInCategory.OST_Doors] = "Doors",
        [BuiltInCategory.OST_Floors] = "Floors",
        [BuiltInCategory.OST_Roofs] = "Roofs",
        [BuiltInCategory.OST_Ceilings] = "Ceilings",
        [BuiltInCategory.OST_GenericModel] = "Generic Models",
        [BuiltInCategory.OST_ElectricalEquipment] = "Electrical Equipment",
        [BuiltInCategory.OST_ElectricalFixtures] = "Electrical Fixtures",
        [BuiltInCategory.OST_MechanicalEquipment] = "Mechanical Equipment",
        [BuiltInCategory.OST_PlumbingFixtures] = "Plumbing Fixtures",
        [BuiltInCategory.OST_SpecialityEquipment] = "Specialty Equipment",
        [BuiltInCategory.OST_RvtLinks] = "RVT Links",
        [BuiltInCategory.OST_DuctCurves] = "Ducts",
        [BuiltInCategory.OST_DuctFitting] = "Duct Fittings",
        [BuiltInCategory.OST_DuctTerminal] = "Air Terminals",
        [BuiltInCategory.OST_DuctAccessory] = "Duct Accessories",
        [BuiltInCategory.OST_FlexDuctCurves] = "Flex Ducts",
        [BuiltInCategory.OST_ElectricalCircuit] = "Electrical Circuits",
        [BuiltInCategory.OST_Wire] = "Wires",
        [BuiltInCategory.OST_PipeCurves] = "Pipes",
        [BuiltInCategory.OST_PipeFitting] = "Pipe Fittings",
        [BuiltInCategory.OST_FlexPipeCurves] = "Flex Pipes",
        [BuiltInCategory.OST_PipeAccessory] = "Pipe Accessories",
        [BuiltInCategory.OST_TelephoneDevices] = "Telephone Devices",
        [BuiltInCategory.OST_NurseCallDevices] = "Nurse Call Devices",
        [BuiltInCategory.OST_SecurityDevices] = "Security Devices",
        [BuiltInCategory.OST_CommunicationDevices] = "Communication Devices",
        [BuiltInCategory.OST_DataDevices] = "Data Devices",
        [BuiltInCategory.OST_FireAlarmDevices] = "Fire Alarm Devices",
        [BuiltInCategory.OST_LightingDevices] = "Lighting Devices",
        [BuiltInCategory.OST_Sprinklers] = "Sprinklers",
        [BuiltInCategory.OST_PipeInsulations] = "Pipe Insulations",
        [BuiltInCategory.OST_DuctInsulations] = "Duct Insulations",
        [BuiltInCategory.OST_CableTrayFitting] = "Cable Tray Fittings",
        [BuiltInCategory.OST_ConduitFitting] = "Conduit Fittings",
        [BuiltInCategory.OST_CableTray] = "Cable Trays",
        [BuiltInCategory.OST_Conduit] = "Conduits",
        [BuiltInCategory.OST_FabricationDuctwork] = "MEP Fabrication Ductwork",
        [BuiltInCategory.OST_FabricationHangers] = "MEP Fabrication Hangers",
        [BuiltInCategory.OST_FabricationPipework] = "MEP Fabrication Pipework",
        [BuiltInCategory.OST_FabricationContainment] = "MEP Fabrication Containment",
        [BuiltInCategory.OST_MechanicalControlDevices] = "Mechanical Control Devices",
    };

    internal Category(BuiltInCategory builtIn)
    {
        BuiltIn = builtIn;
        Id = new ElementId((long)builtIn);
        Name = Names.TryGetValue(builtIn, out var name) ? name : builtIn.ToString();
    }

    /// <summary>The category's id: the <see cref="BuiltInCategory"/> value.</summary>
    public ElementId Id { get; }

    /// <summary>The name Revit shows for the category ("Walls", "Pipes").</summary>
    public string Name { get; }

    /// <summary>Whether project parameters can be bound to the category; every model category here allows it.</summary>
    public bool AllowsBoundParameters => true;

    /// <summary>Which built-in category this is.</summary>
    internal BuiltInCategory BuiltIn { get; }
}
