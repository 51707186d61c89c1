// A plain stand-in for Revit's API (Autodesk.Revit.DB.InsulationLiningBase): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>Insulation wrapped on a pipe, a duct or one of their fittings: an element of its own, hosted by the service.</summary>
public class InsulationLiningBase : Element
{
    internal InsulationLiningBase(Document document, ElementId id, string uniqueId, string name, ElementId hostElementId, double thickness)
        : base(document, id, uniqueId, name)
    {
        HostElementId = hostElementId;
        Thickness = thickness;
    }

    /// <summary>The service the insulation is on.</summary>
    public ElementId HostElementId { get; }

    /// <summary>The insulation's thickness, in feet.</summary>
    public double Thickness { get; }

    /// <summary>The insulation elements on the element <paramref name="hostElementId"/>; throws when the document has no such element.</summary>
    public static ICollection<ElementId> GetInsulationIds(Document document, ElementId hostElementId)
    {
        if (document is null)
        {
            throw new ArgumentNullException(nameof(document));
        }
        if (hostElementId is null || document.GetElement(hostElementId) is null)
        {
            throw new Autodesk.Revit.Exceptions.ArgumentException("The document holds no element with this id.");
        }
        var ids = new List<ElementId>();
        foreach (var element in document.Elements)
        {
            if (element is InsulationLiningBase lining && lining.HostElementId == hostElementId)
            {
                ids.Add(lining.Id);
            }
        }
        return ids;
    }
}
