/*
 * Gathers the distinct material names of an element in a fixed source order: material ids on the
 * element, then on its type, then three built-in material parameters, then the project-named
 * parameters resolved through MaterialNaming.FromParameters. Every name passes through AddName,
 * which trims it, drops empties and skips case-insensitive repeats, so the first-seen spelling and
 * position win. A failure reading material ids is logged and skipped, so later sources still
 * contribute. An empty result is logged at debug level and returned as an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;
using Element = Autodesk.Revit.DB.Element;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// Collects every material name an element can expose.
/// </summary>
/// <remarks>
/// The element's own materials are read first, then the type's, then the built-in material parameters,
/// then the parameters a project names instead. Duplicates are collapsed on the way in.
/// </remarks>
internal static class MaterialNameReader
{
    public static IReadOnlyList<string> Read(
        Document document,
        Element element,
        ElementType? type,
        IReadOnlyList<string> materialParameters,
        IReadOnlyDictionary<string, string>? parameters,
        IAppLogger logger)
    {
        var names = new List<string>();

        // The element is read before its type, so instance materials come first in the list.
        AddMaterials(document, element, names, logger);
        if (type is not null)
        {
            AddMaterials(document, type, names, logger);
        }

        AddParameterMaterial(document, element, BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, names);
        AddParameterMaterial(document, element, BuiltInParameter.MATERIAL_ID_PARAM, names);
        AddParameterMaterial(document, element, BuiltInParameter.HOST_MATERIAL_TEXT, names);

        // Then whatever parameters the project names as holding materials.
        AddNamedMaterials(materialParameters, parameters, names);

        if (names.Count == 0)
        {
            logger.Debug(
                $"No material found for {element.UniqueId} " +
                $"({element.Category?.Name}); it will classify on names alone.");
        }

        return names;
    }

    private static void AddNamedMaterials(
        IReadOnlyList<string> materialParameters,
        IReadOnlyDictionary<string, string>? parameters,
        List<string> names)
    {
        foreach (var value in MaterialNaming.FromParameters(materialParameters, parameters))
        {
            AddName(value, names);
        }
    }

    private static void AddMaterials(Document document, Element element, List<string> names, IAppLogger logger)
    {
        try
        {
            // False excludes paint materials.
            foreach (var id in element.GetMaterialIds(false))
            {
                AddMaterialName(document, id, names);
            }
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException exception)
        {
            // A failure here stops only this element's ids; the type and parameter sources are
            // still read.
            logger.Debug($"Could not read materials for {element.UniqueId}: {exception.Message}");
        }
    }

    private static void AddParameterMaterial(
        Document document,
        Element element,
        BuiltInParameter parameter,
        List<string> names)
    {
        var value = element.get_Parameter(parameter);
        if (value is null || !value.HasValue)
        {
            return;
        }

        if (value.StorageType == StorageType.ElementId)
        {
            // The count before and after shows whether the id resolved to a material.
            var before = names.Count;
            AddMaterialName(document, value.AsElementId(), names);

            // An element id that does not resolve to a material falls back to its text form below.
            if (names.Count > before)
            {
                return;
            }
        }

        // AsString is null for non-string storage, so the displayed value text is used instead,
        // for example for an id that did not resolve.
        AddName(value.AsString() ?? value.AsValueString(), names);
    }

    private static void AddMaterialName(Document document, ElementId? id, List<string> names)
    {
        if (id is null || id == ElementId.InvalidElementId)
        {
            return;
        }

        // Ids of elements that are not materials add nothing.
        if (document.GetElement(id) is not Material material)
        {
            return;
        }

        AddName(material.Name, names);
    }

    private static void AddName(string? value, List<string> names)
    {
        var trimmed = (value ?? string.Empty).Trim();
        // For example, "Concrete " followed by "concrete" keeps only "Concrete".
        if (trimmed.Length > 0 && !names.Contains(trimmed, StringComparer.OrdinalIgnoreCase))
        {
            names.Add(trimmed);
        }
    }
}
