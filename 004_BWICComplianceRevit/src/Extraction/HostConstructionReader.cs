/*
 * Builds one HostElementFacts record for a host element: its reference, kind, type and family
 * names, level, phase, design option, material layers, two thickness figures, structural flag and
 * all instance and type parameters. Layers come from the compound structure of the element's type,
 * and zero-width layers are dropped. The remaining widths are summed into a compound thickness,
 * which is kept apart from the nominal thickness read from the wall width or the thickness
 * parameter. A Revit application exception while reading the structure produces an empty layer
 * list, so the record is still built.
 */
using Autodesk.Revit.DB;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Revit.Extraction;
using BWICCompliance.Revit.Versioning;
using Element = Autodesk.Revit.DB.Element;
using Level = Autodesk.Revit.DB.Level;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// Reads the construction of a host element, without interpreting it.
///
/// Walls, floors, roofs and ceilings yield a compound structure from their type; other hosts yield none.
/// </summary>
internal sealed class HostConstructionReader
{
    /// <summary>
    /// Supplies numeric element id values for references and backs the parameter service, so both
    /// use the same version handling.
    /// </summary>
    private readonly IRevitVersionAdapter _versionAdapter;
    private readonly ParameterService _parameters;
    private readonly IAppLogger _logger;

    public HostConstructionReader(IRevitVersionAdapter versionAdapter, IAppLogger logger)
    {
        _versionAdapter = versionAdapter ?? throw new ArgumentNullException(nameof(versionAdapter));
        // The logger is scoped to this class's name; a null logger makes the null-conditional
        // yield null, so the throw still fires.
        _logger = logger?.ForScope(nameof(HostConstructionReader)) ?? throw new ArgumentNullException(nameof(logger));
        _parameters = new ParameterService(versionAdapter);
    }

    /// <summary>
    /// Reads the host. An element that turns out not to host anything is returned with no layers and
    /// no thickness.
    /// </summary>
    public HostElementFacts Read(Element element, ModelSourceRegistry.Entry entry, HostResolutionMethod resolvedBy)
    {
        if (element is null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        var document = entry.Document;
        // The type can be null. The type name then falls back to the element name, family and type
        // parameters become null, and no layers are read.
        var type = document.GetElement(element.GetTypeId()) as ElementType;
        var reference = new Core.Model.Values.ElementRef(element.UniqueId, _versionAdapter.GetElementIdValue(element.Id), entry.Source);
        // Layers are read once and reused for both the list and its sum, so the compound thickness
        // always matches the listed layers.
        var layers = ReadLayers(document, element, type);

        return new HostElementFacts(
            reference,
            ClassifyHost(element),
            typeName: type?.Name ?? element.Name ?? string.Empty,
            resolvedBy: resolvedBy,
            family: type?.FamilyName,
            level: LevelNames.Read(document, element),
            phase: ReadPhaseName(document, element),
            designOption: element.DesignOption?.Name,
            compoundThickness: SumLayers(layers),
            nominalThickness: ReadNominalThickness(element),
            layers: layers,
            structural: ReadStructuralFlag(element),
            instanceParameters: _parameters.ReadAll(element),
            typeParameters: type is null ? null : _parameters.ReadAll(type));
    }

    private IReadOnlyList<MaterialLayer> ReadLayers(Document document, Element element, ElementType? type)
    {
        var structure = TryGetCompoundStructure(type);
        if (structure is null)
        {
            return Array.Empty<MaterialLayer>();
        }

        var layers = new List<MaterialLayer>();
        try
        {
            // Indices refer to positions in the full layer list, so skipping zero-width layers
            // below does not shift the core range. For example, first 1 and last 2 on four layers
            // marks layers 1 and 2 as core.
            var firstCore = structure.GetFirstCoreLayerIndex();
            var lastCore = structure.GetLastCoreLayerIndex();
            // Only the layer whose index equals this value is flagged structural.
            var structuralMaterial = structure.StructuralMaterialIndex;
            var revitLayers = structure.GetLayers();

            for (var index = 0; index < revitLayers.Count; index++)
            {
                var layer = revitLayers[index];

                // A zero width layer carries no thickness to count, so it is skipped.
                if (layer.Width <= 0)
                {
                    continue;
                }

                layers.Add(new MaterialLayer(
                    ReadMaterialName(document, layer.MaterialId),
                    Core.Model.Values.Length.FromRevitFeet(layer.Width),
                    layer.Function.ToString(),
                    IsStructural: index == structuralMaterial,
                    IsCore: index >= firstCore && index <= lastCore));
            }
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException exception)
        {
            // A failure partway through discards any layers already gathered rather than returning
            // a partial list.
            _logger.Debug($"Could not read the compound structure of '{type?.Name ?? element.Name}': {exception.Message}");
            return Array.Empty<MaterialLayer>();
        }

        return layers;
    }

    /// <summary>
    /// Compound structures only exist on element types, not on instances.
    /// </summary>
    private static CompoundStructure? TryGetCompoundStructure(ElementType? type)
    {
        try
        {
            // Only these four type classes expose a compound structure here; any other type, or a
            // null type, gives null and so no layers.
            return type switch
            {
                WallType wall => wall.GetCompoundStructure(),
                FloorType floor => floor.GetCompoundStructure(),
                RoofType roof => roof.GetCompoundStructure(),
                CeilingType ceiling => ceiling.GetCompoundStructure(),
                _ => null
            };
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            return null;
        }
    }

    private static string ReadMaterialName(Document document, ElementId materialId)
    {
        // A layer with no material gets an empty name rather than null.
        if (materialId is null || materialId == ElementId.InvalidElementId)
        {
            return string.Empty;
        }

        // An id that resolves to something other than a Material also yields an empty name.
        return document.GetElement(materialId) is Material material ? material.Name ?? string.Empty : string.Empty;
    }

    /// <summary>
    /// Sums the layer thicknesses in millimetres. For example, layers of 102.5, 50 and 12.5 give
    /// 165 mm. An empty list or a non-positive total gives null.
    /// </summary>
    private static Core.Model.Values.Length? SumLayers(IReadOnlyList<MaterialLayer> layers)
    {
        if (layers.Count == 0)
        {
            return null;
        }

        var millimetres = 0.0;
        foreach (var layer in layers)
        {
            millimetres += layer.Thickness.Millimetres;
        }

        return millimetres > 0 ? Core.Model.Values.Length.FromMillimetres(millimetres) : null;
    }

    private static Core.Model.Values.Length? ReadNominalThickness(Element element)
    {
        // Walls report their width directly. Other hosts fall back to their thickness parameter.
        if (element is Wall wall)
        {
            // Wall.Width is in feet and is converted; a zero width gives null.
            return wall.Width > 0 ? Core.Model.Values.Length.FromRevitFeet(wall.Width) : null;
        }

        // Only a positive double value is accepted; a missing, empty or non-double parameter gives
        // null.
        var parameter = element.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM);
        if (parameter is not null && parameter.HasValue && parameter.StorageType == StorageType.Double && parameter.AsDouble() > 0)
        {
            return Core.Model.Values.Length.FromRevitFeet(parameter.AsDouble());
        }

        return null;
    }

    private static Trilean ReadStructuralFlag(Element element)
    {
        // The same built-in parameter is read for every host kind. A missing, empty or non-integer
        // value gives Indeterminate.
        var parameter = element.get_Parameter(BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT);
        if (parameter is null || !parameter.HasValue || parameter.StorageType != StorageType.Integer)
        {
            return Trilean.Indeterminate;
        }

        // 0 maps to False; any other integer, such as 1, maps to True.
        return parameter.AsInteger() == 0 ? Trilean.False : Trilean.True;
    }

    private static string? ReadPhaseName(Document document, Element element)
    {
        // The created phase is an element id, resolved to its name; an id that does not resolve
        // gives null.
        var parameter = element.get_Parameter(BuiltInParameter.PHASE_CREATED);
        if (parameter is null || !parameter.HasValue || parameter.StorageType != StorageType.ElementId)
        {
            return null;
        }

        return document.GetElement(parameter.AsElementId())?.Name;
    }

    /// <summary>
    /// RoofBase matches every roof subclass; anything else, such as a family instance acting as
    /// host, is Unknown.
    /// </summary>
    private static HostKind ClassifyHost(Element element) => element switch
    {
        Wall => HostKind.Wall,
        Floor => HostKind.Floor,
        RoofBase => HostKind.Roof,
        Ceiling => HostKind.Ceiling,
        _ => HostKind.Unknown
    };
}
