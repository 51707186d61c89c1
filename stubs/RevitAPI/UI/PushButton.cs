// A plain stand-in for Revit's API (Autodesk.Revit.UI.PushButton): only the members the add-in calls.
namespace Autodesk.Revit.UI;

/// <summary>
/// A button that runs an external command. The text-only ribbon here never makes one: RibbonPanel.AddItem returns a
/// plain <see cref="RibbonItem"/>, so no icon is ever set.
/// </summary>
public class PushButton : RibbonButton
{
    internal PushButton(PushButtonData data)
        : base(data)
    {
    }
}
