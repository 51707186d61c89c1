/*
 * Finds a level name for an element in three stages: its own LevelId, then a fixed list of level
 * parameters in priority order, then, for family instances, the host's level. At the first two
 * stages a blank name falls through to the next source. Null inputs and Revit application
 * exceptions give null, and ReadOrDash turns a null or blank result into "-" for display.
 */
using Autodesk.Revit.DB;
using Element = Autodesk.Revit.DB.Element;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// Reads the level an element belongs to, falling back to its host.
/// </summary>
internal static class LevelNames
{
    /// <summary>
    /// Order is priority: the first parameter that yields a non-blank name wins.
    /// </summary>
    private static readonly BuiltInParameter[] LevelParameters =
    {
        BuiltInParameter.LEVEL_PARAM,
        BuiltInParameter.FAMILY_LEVEL_PARAM,
        BuiltInParameter.SCHEDULE_LEVEL_PARAM,
        BuiltInParameter.FAMILY_HOST_LEVEL_PARAM,
        BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM,
        BuiltInParameter.INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM
    };

    /// <summary>Returns the level name, or null when the element is not associated with one.</summary>
    public static string? Read(Document document, Element element)
    {
        if (document is null || element is null)
        {
            return null;
        }

        try
        {
            if (element.LevelId is not null && element.LevelId != ElementId.InvalidElementId &&
                document.GetElement(element.LevelId)?.Name is { } direct && !string.IsNullOrWhiteSpace(direct))
            {
                return direct;
            }

            foreach (var parameter in LevelParameters)
            {
                var name = From(document, element.get_Parameter(parameter));
                if (!string.IsNullOrWhiteSpace(name))
                {
                    return name;
                }
            }

            // Reached only when neither the element's LevelId nor any listed parameter gave a
            // name.
            if (element is FamilyInstance instance && instance.Host is { } host &&
                host.LevelId is not null && host.LevelId != ElementId.InvalidElementId)
            {
                return document.GetElement(host.LevelId)?.Name;
            }
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            return null;
        }

        return null;
    }

    /// <summary>
    /// For example, an element with no level at any stage reads as "-".
    /// </summary>
    public static string ReadOrDash(Document document, Element element) =>
        Read(document, element) is { } name && !string.IsNullOrWhiteSpace(name) ? name : "-";

    private static string? From(Document document, Parameter? parameter)
    {
        if (parameter is null || !parameter.HasValue)
        {
            return null;
        }

        // An element-id parameter is resolved to the named element. An unresolved id or a blank
        // name returns null rather than falling back to a string reading.
        if (parameter.StorageType == StorageType.ElementId)
        {
            var id = parameter.AsElementId();
            if (id is not null && id != ElementId.InvalidElementId &&
                document.GetElement(id)?.Name is { } name && !string.IsNullOrWhiteSpace(name))
            {
                return name;
            }

            return null;
        }

        // String parameters are returned raw, with blanks filtered by the caller; other storage
        // types, such as doubles, give null.
        return parameter.StorageType == StorageType.String ? parameter.AsString() : null;
    }
}
