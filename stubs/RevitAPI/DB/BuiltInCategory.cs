// A plain stand-in for Revit's API (Autodesk.Revit.DB.BuiltInCategory): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>
/// Revit's own categories. A category's <see cref="Category.Id"/> holds this value, so
/// <c>(BuiltInCategory)category.Id.Value</c> names it. Holds the names the add-in and its settings use.
/// </summary>
public enum BuiltInCategory
{
    OST_Walls = -2000011,
    OST_Windows = -2000014,
    OST_Doors = -2000023,
    OST_Floors = -2000032,
    OST_Roofs = -2000035,
    OST_Ceilings = -2000038,
    OST_GenericModel = -2000151,
    OST_ElectricalEquipment = -2001040,
    OST_ElectricalFixtures = -2001060,
    OST_MechanicalEquipment = -2001140,
    OST_PlumbingFixtures = -2001160,
    OST_SpecialityEquipment = -2001350,
    OST_RvtLinks = -2001352,
    OST_DuctCurves = -2008000,
    OST_DuctFitting = -2008010,
    OST_DuctTerminal = -2008013,
    OST_DuctAccessory = -2008016,
    OST_FlexDuctCurves = -2008020,
    OST_ElectricalCircuit = -2008037,
    OST_Wire = -2008039,
    OST_PipeCurves = -2008044,
    OST_PipeFitting = -2008049,
    OST_FlexPipeCurves = -2008050,
    OST_PipeAccessory = -2008055,
    OST_TelephoneDevices = -2008075,
    OST_NurseCallDevices = -2008077,
    OST_SecurityDevices = -2008079,
    OST_CommunicationDevices = -2008081,
    OST_DataDevices = -2008083,
    OST_FireAlarmDevices = -2008085,
    OST_LightingDevices = -2008087,
    OST_Sprinklers = -2008099,
    OST_PipeInsulations = -2008122,
    OST_DuctInsulations = -2008123,
    OST_CableTrayFitting = -2008126,
    OST_ConduitFitting = -2008128,
    OST_CableTray = -2008130,
    OST_Conduit = -2008132,
    OST_FabricationDuctwork = -2008193,
    OST_FabricationHangers = -2008203,
    OST_FabricationPipework = -2008208,
    OST_FabricationContainment = -2008209,
    OST_MechanicalControlDevices = -2008236,
}
