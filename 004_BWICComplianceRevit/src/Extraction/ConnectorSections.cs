using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;
using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// Reads the size of an element from its MEP connectors.
/// </summary>
internal static class ConnectorSections
{
    public static ConnectorSection Read(FamilyInstance? instance, IAppLogger? logger)
    {
        // With no instance there is nothing to read, so the result is an empty section and not an
        // exception.
        if (instance == null) return ConnectorSection.None;

        try
        {
            // An element without an MEP model or a connector manager reaches the set overload as
            // null and yields None.
            return Read(instance.MEPModel?.ConnectorManager?.Connectors, logger);
        }
        catch (ApplicationException exception)
        {
            // The element refuses to expose a connector manager - keep the rest of the row.
            logger?.Info($"The connectors of {instance.UniqueId} could not be reached: {exception.Message}");
            return ConnectorSection.None;
        }
    }

    /// <summary>
    /// Precondition: sizes are in Revit feet. A null set yields None.
    /// </summary>
    public static ConnectorSection Read(ConnectorSet? connectors, IAppLogger? logger)
    {
        if (connectors == null) return ConnectorSection.None;

        // Revit sizes are in feet throughout. The largest connector is taken, not the first,
        // because which connector Revit reports first is arbitrary.
        var largestDiameter = 0.0;
        var largestWidth    = 0.0;
        var largestHeight   = 0.0;

        try
        {
            foreach (var item in connectors)
            {
                // Non-connector items in the set are skipped.
                if (item is not Connector connector) continue;

                try
                {
                    if (connector.Shape == ConnectorProfileType.Round)
                    {
                        // Radius is kept here and doubled only once at the end. For example, a
                        // largest radius of 0.25 ft gives a 0.5 ft diameter.
                        largestDiameter = Math.Max(largestDiameter, connector.Radius);
                    }
                    else if (connector.Shape == ConnectorProfileType.Rectangular)
                    {
                        // Width and height are maximised independently, so they may come from
                        // different connectors.
                        largestWidth  = Math.Max(largestWidth,  connector.Width);
                        largestHeight = Math.Max(largestHeight, connector.Height);
                    }
                }
                catch (ApplicationException)
                {
                    // A connector that refuses its dimensions contributes nothing; it must not
                    // take the whole section down with it.
                }
            }
        }
        catch (ApplicationException)
        {
            // If enumerating the set itself fails, sizes from connectors already read are
            // discarded and the result is None.
            return ConnectorSection.None;
        }

        // A zero maximum means no connector of that shape was seen, so that dimension is passed as
        // null.
        return ConnectorProfile.Decide(
            outerDiameter: largestDiameter > 0 ? Length.FromRevitFeet(largestDiameter * 2) : null,
            width:       largestWidth    > 0 ? Length.FromRevitFeet(largestWidth)         : null,
            height:      largestHeight   > 0 ? Length.FromRevitFeet(largestHeight)        : null);
    }
}
