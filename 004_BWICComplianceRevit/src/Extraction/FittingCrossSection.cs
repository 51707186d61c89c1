/*
 * Finds a fitting's or accessory's cross-section by trying three sources in order: its connectors,
 * then its own size parameters, then the sizes of the straight runs it directly connects to.
 * Largest takes the biggest positive length across a list of built-in parameters on the element,
 * and falls back to the element's type only if the element itself gives none.
 * ConnectorProfile.Decide turns the gathered diameter, width and height into a section. Each
 * fallback outcome is logged through Say. API exceptions are caught and read as no value.
 */
using System;
using System.Globalization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;
using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// Works out the cross-section of a fitting or accessory whose connectors describe no profile.
/// </summary>
internal static class FittingCrossSection
{
    /// <summary>
    /// Order does not matter, because Largest keeps the maximum over all entries.
    /// </summary>
    private static readonly BuiltInParameter[] RoundParameters =
    {
        BuiltInParameter.RBS_PIPE_DIAMETER_PARAM,
        BuiltInParameter.RBS_PIPE_OUTER_DIAMETER,
        BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM,
        BuiltInParameter.RBS_CABLETRAY_DIAMETER_PARAM,
        BuiltInParameter.FABRICATION_DUCT_DIAMETER,
        BuiltInParameter.RBS_DUCT_DIAMETER_PARAM
    };

    /// <summary>
    /// Width and height are maximised separately. Width and height can therefore come from
    /// different parameters of the same element.
    /// </summary>
    private static readonly BuiltInParameter[] WidthParameters =
    {
        BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM,
        BuiltInParameter.RBS_CONDUIT_COMPOUND_DIM1,
        BuiltInParameter.FABRICATION_PART_WIDTH,
        BuiltInParameter.RBS_CURVE_WIDTH_PARAM
    };

    private static readonly BuiltInParameter[] HeightParameters =
    {
        BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM,
        BuiltInParameter.FABRICATION_PART_HEIGHT,
        BuiltInParameter.RBS_CURVE_HEIGHT_PARAM
    };

    /// <summary>
    /// The cross-section of the fitting: from its connectors, else from its own size
    /// parameters, else from the runs it connects to.
    /// </summary>
    public static ConnectorSection Read(FamilyInstance instance, IAppLogger logger)
    {
        // A null instance returns None without logging.
        if (instance == null)
        {
            return ConnectorSection.None;
        }

        var fromConnectors = ConnectorSections.Read(instance, logger);
        // A profile from the connectors is used without any log line.
        if (fromConnectors.FormFactor != ServiceFormFactor.Unknown)
        {
            return fromConnectors;
        }

        var fromParameters = FromParameters(instance);
        if (fromParameters.FormFactor != ServiceFormFactor.Unknown)
        {
            Say(logger, instance,
                "its own size parameters state " + Describe(fromParameters) + ". Its connectors describe no profile - an electrical connector has a voltage and a number of poles, not a shape.");
            return fromParameters;
        }

        // neighbour receives a description of the run the size is attributed to, or null.
        var fromRun = FromTheRun(instance, out var neighbour);
        if (fromRun.FormFactor != ServiceFormFactor.Unknown)
        {
            Say(logger, instance,
                "it has the size of the run it sits in, " + Describe(fromRun) + ", read from " + (neighbour ?? "what it connects to") + ". Neither its connectors nor its own parameters state one.");
            return fromRun;
        }

        // All three sources came up empty, so the result is None.
        Say(logger, instance,
            "no cross-section could be established: its connectors describe no profile, its own size parameters are empty, and nothing it connects to states a size either. Every size check against it will read 'not established', and the opening's percentage fill will be withheld while it is in there.");
        return ConnectorSection.None;
    }

    /// <summary>
    /// The sizing the element declares for itself, or failing that its type.
    /// </summary>
    private static ConnectorSection FromParameters(FamilyInstance instance)
    {
        // Three independent maxima are gathered; choosing between a round and a rectangular
        // section is left to ConnectorProfile.Decide.
        var diameter = Largest(instance, RoundParameters);
        var width = Largest(instance, WidthParameters);
        var height = Largest(instance, HeightParameters);
        return ConnectorProfile.Decide(diameter, width, height);
    }

    /// <summary>
    /// The size of the runs a fitting connects to: the largest diameter and the largest
    /// rectangular section among them.
    /// </summary>
    private static ConnectorSection FromTheRun(FamilyInstance instance, out string neighbour)
    {
        // Stays null unless some run leaves a size established.
        neighbour = null;
        Length? diameter = null;
        Length? width = null;
        Length? height = null;

        try
        {
            var connectors = instance.MEPModel?.ConnectorManager?.Connectors;
            if (connectors == null)
            {
                return ConnectorSection.None;
            }

            foreach (var item in connectors)
            {
                if (!(item is Connector connector))
                {
                    continue;
                }

                try
                {
                    if (connector.AllRefs == null)
                    {
                        continue;
                    }

                    foreach (var reference in connector.AllRefs)
                    {
                        // Only straight runs count. A fitting next to another fitting gains
                        // nothing from it.
                        if (!(reference is Connector other) || !IsARun(other.Owner))
                        {
                            continue;
                        }

                        var owner = other.Owner;
                        // The diameter is the largest across every connected run.
                        diameter = Bigger(diameter, Largest(owner, RoundParameters));

                        var w = Largest(owner, WidthParameters);
                        var h = Largest(owner, HeightParameters);
                        // Width and height are taken as a pair from the same owner, chosen by
                        // area. Example: 400 x 200 (80,000 mm²) loses to 300 x 300 (90,000 mm²).
                        // An owner with width but no height adds nothing.
                        if (w.HasValue && h.HasValue && (!width.HasValue || !height.HasValue || w.Value.Millimetres * h.Value.Millimetres > width.Value.Millimetres * height.Value.Millimetres))
                        {
                            width = w;
                            height = h;
                        }

                        // Names the first owner after which any size is known. A later, larger run
                        // can still supply the size without changing this name.
                        if (neighbour == null && (diameter.HasValue || (width.HasValue && height.HasValue)))
                        {
                            neighbour = Describe(owner);
                        }
                    }
                }
                catch (ApplicationException)
                {
                    // A connector the API will not open is not the rest of them.
                }
            }
        }
        catch (ApplicationException)
        {
            // Failing to open the connector set discards any sizes already gathered.
            return ConnectorSection.None;
        }

        // Both a diameter and a rectangle may be present here; Decide settles which one is used.
        return ConnectorProfile.Decide(diameter, width, height);
    }

    /// <summary>
    /// A straight run of service, as opposed to a fitting or accessory on one.
    /// </summary>
    private static bool IsARun(Element owner) =>
        owner is Autodesk.Revit.DB.Plumbing.Pipe || owner is Autodesk.Revit.DB.Plumbing.FlexPipe ||
        owner is Duct || owner is FlexDuct || owner is CableTray || owner is Conduit;

    /// <summary>
    /// Example: if the instance has any positive size among these parameters, the type is ignored
    /// entirely; only when all are empty are the type's values used.
    /// </summary>
    private static Length? Largest(Element element, BuiltInParameter[] parameters)
    {
        Length? found = null;
        foreach (var parameter in parameters)
        {
            found = Bigger(found, Read(element, parameter));
        }

        if (found.HasValue)
        {
            return found;
        }

        var type = TypeOf(element);
        if (type == null)
        {
            return null;
        }

        foreach (var parameter in parameters)
        {
            found = Bigger(found, Read(type, parameter));
        }

        return found;
    }

    /// <summary>
    /// A family instance's type is its Symbol. Other elements go through GetTypeId and a document
    /// lookup, and an invalid id gives null.
    /// </summary>
    private static Element TypeOf(Element element)
    {
        try
        {
            if (element is FamilyInstance instance)
            {
                return instance.Symbol;
            }

            var typeId = element.GetTypeId();
            return typeId == null || typeId == ElementId.InvalidElementId ? null : element.Document?.GetElement(typeId);
        }
        catch (ApplicationException)
        {
            return null;
        }
    }

    /// <summary>
    /// A length parameter as Revit holds it, in feet. A missing, empty, non-double or
    /// non-positive value reads as nothing.
    /// </summary>
    private static Length? Read(Element element, BuiltInParameter parameter)
    {
        try
        {
            var candidate = element.get_Parameter(parameter);
            if (candidate == null || !candidate.HasValue || candidate.StorageType != StorageType.Double)
            {
                return null;
            }

            // Zero or negative values are treated as unset. FromRevitFeet converts Revit's
            // internal feet.
            var value = candidate.AsDouble();
            return value > 0 ? Length.FromRevitFeet(value) : (Length?)null;
        }
        catch (ApplicationException)
        {
            return null;
        }
    }

    /// <summary>
    /// A null right keeps left, and a null left yields right. On a tie, left is kept.
    /// </summary>
    private static Length? Bigger(Length? left, Length? right)
    {
        if (!right.HasValue)
        {
            return left;
        }

        return left.HasValue && right.Value.Millimetres <= left.Value.Millimetres ? left : right;
    }

    /// <summary>
    /// Any non-circular section is printed as width x height, with "?" for a missing side.
    /// </summary>
    private static string Describe(ConnectorSection section) =>
        section.FormFactor == ServiceFormFactor.Circular ? Millimetres(section.OuterDiameter) + " mm diameter" : Millimetres(section.Width) + " x " + Millimetres(section.Height) + " mm";

    private static string Describe(Element element)
    {
        try
        {
            return element.Category?.Name + ": " + element.Name + " [id " + element.Id + "]";
        }
        catch (ApplicationException)
        {
            return "the element it connects to";
        }
    }

    /// <summary>
    /// Rounded to one decimal in invariant culture, so 152.44 becomes "152.4".
    /// </summary>
    private static string Millimetres(Length? length) =>
        length.HasValue ? Math.Round(length.Value.Millimetres, 1).ToString(CultureInfo.InvariantCulture) : "?";

    /// <summary>
    /// A null logger writes nothing. A Revit API exception raised while logging is dropped so that
    /// reading continues.
    /// </summary>
    private static void Say(IAppLogger logger, FamilyInstance instance, string what)
    {
        try
        {
            logger?.Info("FittingCrossSection: " + Describe(instance) + " - " + what);
        }
        catch (ApplicationException)
        {
        }
    }
}
