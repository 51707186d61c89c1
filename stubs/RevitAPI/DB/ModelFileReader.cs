// A plain stand-in for Revit's API: reads a Document from a plain JSON model file, in place of an .rvt.
//
// THE MODEL FILE. One JSON object. Lengths and coordinates are in millimetres (converted to Revit's internal
// feet, 304.8 mm to the foot, when read); points are [x, y, z]; a box is { "min": [x, y, z], "max": [x, y, z] }.
// Every key but those marked "required" may be left out.
//
//   "title"           the document's title (default: the file name without extension)
//   "creationGuid"    the model's identity (default: derived from the file name, so it is stable)
//   "workshared"      true for a workshared model; "centralGuid" its central model's identity
//   "worksets"        [{ "id", "name", "open" (true), "visibleByDefault" (true) }]: user worksets of a
//                     workshared model (default: one, "Workset1"); elements name theirs with "workset"
//   "cloudModelGuid"  present for a model kept in the cloud
//   "projectInformation"  parameters (see below) of the project information element
//   "levels"          [{ "id", "name" (required), "elevation" }]
//   "materials"       [{ "id", "name" (required) }] or [names] (a material named anywhere else is made when
//                     first named)
//   "phases", "designOptions"  [names] (also made when an element first names one)
//   "views"           [{ "id", "name" (required), "type" (a ViewType name; default "ThreeD"), "template",
//                       "sectionBox" (box, 3D views), "hiddenCategories" [BuiltInCategory names],
//                       "hiddenElements" [ids], "linkViews" [{ "link": link id, "view": name of a view in
//                       the linked file }] }]  (default: one 3D view "{3D}")
//   "activeView"      the name of the active view (default: the first listed)
//   "walls", "floors", "roofs", "ceilings"
//                     [{ "type" (required), "family", "box" (required), "layers": [{ "material",
//                        "thickness", "function" (a MaterialFunctionAssignment name; default Structure),
//                        "core", "structural" }], "structural" (walls: true/false), "typeParameters" }]
//                     The layers belong to the type (the first element to name the type gives them). A
//                     wall's location line runs along the longer side of its box, at its base; its width is
//                     the sum of its layers (else the box's thinner side). A floor's thickness likewise.
//   "ducts", "flexDucts", "pipes", "flexPipes", "conduits", "cableTrays"
//                     [{ "start", "end" (required), "diameter" (pipes, conduits and round ducts) with
//                        "outerDiameter" (default the diameter), or "width" and "height" (trays and
//                        rectangular ducts), "type", "family", "system", "classification", "material",
//                        "insulation": { "id", "thickness" (required), "type", "material" } (pipes and
//                        ducts only) }]
//                     The geometry is the box the section sweeps along the line; a connector sits at each
//                     end. Insulation is an element of its own, hosted by the service, whose geometry is the
//                     service's box grown by the thickness all round the section.
//   "fabricationParts"
//                     [{ "category" (required, OST_Fabrication...), "start", "end" (a straight; else "box"
//                        and "connectors"), "diameter" or "width" and "height", "straight",
//                        "insulation": { "thickness", "type" } (the part's own insulation, not an element),
//                        "type", "family", "system", "classification" }]
//   "familyInstances" [{ "family", "type", "category" (all required; category a BuiltInCategory name),
//                        "host" (an element id), "box", "point" (default the box's centre), "typeParameters",
//                        "connectors": [{ "shape" (Round/Rectangular), "diameter" or "width" and "height",
//                        "origin" (default the point), "direction" (default up) }], "system",
//                        "classification", "insulation" (pipe and duct fittings and accessories) }]
//   "links"           [{ "path" (required; relative to this file), "name" (the link type's name; default
//                        the file name), "translation" (mm), "rotation" (degrees about Z), "loaded" (true) }]
//                     Each placement is named "<link type name> : <n>". A linked file is read once per host
//                     however often it is placed; its own links are not loaded.
//
// Levels, materials and views take "id" and "uniqueId". Every other element (walls to links) also takes:
// "id" (default: the next free id, in the order the file lists things), "uniqueId" (default: the creation
// GUID and the id, so it is stable), "name" (default: its type's name), "level" (a level's name),
// "workset", "phase", "designOption", "materials" [names] and "parameters"; and an element with connectors
// (a run, a fabrication part, a family instance with "connectors") takes "connectedTo" [ids]: the nearest
// free connectors of the two are joined. Types, families and materials made along the way take the next free
// ids as they are made.
//
// PARAMETERS are { "name": value }. A value is text ("60 min"), true/false (Yes/No), a number (a length in
// mm), or an object: { "length": mm } | { "number": n } | { "integer": n } | { "yesNo": b } | { "text": s } |
// { "element": id }, any of them with "readOnly": true. Sizes, systems, levels, thicknesses and the phase
// are also given their Revit built-in parameters (Diameter, Outside Diameter, Width, Height, System Name,
// System Classification, Level, Thickness, Structural, Phase Created).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB;

/// <summary>Reads a <see cref="Document"/> from a JSON model file (the format is above).</summary>
internal sealed class ModelFileReader
{
    private const double MillimetresPerFoot = 304.8;

    /// <summary>The built-in parameters the reader gives elements: name, data type and whether it can be written.</summary>
    private static readonly Dictionary<BuiltInParameter, (string Name, ForgeTypeId Spec, bool ReadOnly)> BuiltIns = new()
    {
        [BuiltInParameter.LEVEL_PARAM] = ("Level", SpecTypeId.Reference, false),
        [BuiltInParameter.FAMILY_LEVEL_PARAM] = ("Level", SpecTypeId.Reference, false),
        [BuiltInParameter.PHASE_CREATED] = ("Phase Created", SpecTypeId.Reference, false),
        [BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM] = ("Thickness", SpecTypeId.Length, true),
        [BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT] = ("Structural", SpecTypeId.Boolean.YesNo, false),
        [BuiltInParameter.RBS_PIPE_DIAMETER_PARAM] = ("Diameter", SpecTypeId.Length, false),
        [BuiltInParameter.RBS_PIPE_OUTER_DIAMETER] = ("Outside Diameter", SpecTypeId.Length, true),
        [BuiltInParameter.RBS_CURVE_DIAMETER_PARAM] = ("Diameter", SpecTypeId.Length, false),
        [BuiltInParameter.RBS_CURVE_WIDTH_PARAM] = ("Width", SpecTypeId.Length, false),
        [BuiltInParameter.RBS_CURVE_HEIGHT_PARAM] = ("Height", SpecTypeId.Length, false),
        [BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM] = ("Width", SpecTypeId.Length, false),
        [BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM] = ("Height", SpecTypeId.Length, false),
        [BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM] = ("Diameter(Trade Size)", SpecTypeId.Length, false),
        [BuiltInParameter.RBS_CONDUIT_OUTER_DIAM_PARAM] = ("Outside Diameter", SpecTypeId.Length, true),
        [BuiltInParameter.RBS_SYSTEM_NAME_PARAM] = ("System Name", SpecTypeId.String.Text, true),
        [BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM] = ("System Classification", SpecTypeId.String.Text, true),
    };

    private static readonly HashSet<string> RootKeys = new(StringComparer.Ordinal)
    {
        "title", "creationGuid", "workshared", "centralGuid", "worksets", "cloudModelGuid", "projectInformation",
        "levels", "materials", "phases", "designOptions", "views", "activeView", "walls", "floors", "roofs", "ceilings",
        "ducts", "flexDucts", "pipes", "flexPipes", "conduits", "cableTrays", "fabricationParts", "familyInstances", "links",
    };

    private static readonly string[] ElementSections =
    {
        "walls", "floors", "roofs", "ceilings", "ducts", "flexDucts", "pipes", "flexPipes", "conduits", "cableTrays",
        "fabricationParts", "familyInstances", "links", "levels", "materials", "views",
    };

    private readonly string _path;
    private readonly Autodesk.Revit.ApplicationServices.Application _application;
    private readonly bool _isLinked;
    private readonly Dictionary<string, Document> _links;
    private readonly HashSet<long> _statedIds = new();
    private readonly Dictionary<string, Level> _levels = new(StringComparer.Ordinal);
    private readonly Dictionary<string, Material> _materials = new(StringComparer.Ordinal);
    private readonly Dictionary<string, Phase> _phases = new(StringComparer.Ordinal);
    private readonly Dictionary<string, DesignOption> _options = new(StringComparer.Ordinal);
    private readonly Dictionary<string, int> _worksets = new(StringComparer.Ordinal);
    private readonly Dictionary<string, ElementType> _types = new(StringComparer.Ordinal);
    private readonly Dictionary<string, Family> _families = new(StringComparer.Ordinal);
    private readonly Dictionary<string, InternalDefinition> _definitions = new(StringComparer.Ordinal);
    private readonly Dictionary<string, int> _placements = new(StringComparer.Ordinal);
    private readonly List<(FamilyInstance Instance, long HostId, string Where)> _pendingHosts = new();
    private readonly List<(Element Element, long OtherId, string Where)> _pendingJoins = new();
    private readonly List<(View View, long LinkId, string ViewName, string Where)> _pendingLinkViews = new();
    private readonly List<View> _views = new();
    private Document _document = null!;
    private long _nextId = 1;

    private ModelFileReader(string path, Autodesk.Revit.ApplicationServices.Application application, bool isLinked, Dictionary<string, Document> links)
    {
        _path = path;
        _application = application;
        _isLinked = isLinked;
        _links = links;
    }

    /// <summary>Reads the model file at <paramref name="path"/> as a host document, with its loaded links.</summary>
    internal static Document Read(string path, Autodesk.Revit.ApplicationServices.Application application)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException("A model file path is required.", nameof(path));
        }
        var full = Path.GetFullPath(path);
        return new ModelFileReader(full, application, false, new Dictionary<string, Document>(StringComparer.Ordinal)).Read();
    }

    private Document Read()
    {
        if (!File.Exists(_path))
        {
            throw new FileNotFoundException("The model file does not exist.", _path);
        }
        using var json = JsonDocument.Parse(File.ReadAllText(_path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
        var root = json.RootElement;
        if (root.ValueKind != JsonValueKind.Object)
        {
            throw Fault("the file", "a model file is one JSON object.");
        }
        foreach (var property in root.EnumerateObject())
        {
            if (!RootKeys.Contains(property.Name))
            {
                throw Fault(property.Name, "a model file has no such key.");
            }
        }

        var fileName = Path.GetFileNameWithoutExtension(_path);
        var creation = GuidOr(root, "creationGuid", "creation:" + Path.GetFileName(_path));
        var workshared = Bool(root, "workshared") ?? false;
        _document = new Document(
            _application,
            _path,
            Text(root, "title") ?? fileName,
            _isLinked,
            creation,
            workshared,
            GuidOr(root, "centralGuid", "central:" + Path.GetFileName(_path)),
            Has(root, "cloudModelGuid") ? GuidOr(root, "cloudModelGuid", string.Empty) : (Guid?)null);

        CollectStatedIds(root);
        ReadWorksets(root, workshared);

        var infoId = NewId(null, "projectInformation");
        var info = new ProjectInfo(_document, infoId, UniqueIdFor(null, infoId.Value), "Project Information");
        _document.Add(info);
        _document.ProjectInformation = info;
        if (root.TryGetProperty("projectInformation", out var infoParameters))
        {
            AddNamedParameters(info, infoParameters, "projectInformation");
        }

        foreach (var name in Strings(root, "phases", "phases"))
        {
            PhaseNamed(name);
        }
        foreach (var name in Strings(root, "designOptions", "designOptions"))
        {
            OptionNamed(name);
        }
        foreach (var (item, where) in Items(root, "levels"))
        {
            var name = Required(Text(item, "name"), where, "name");
            if (_levels.ContainsKey(name))
            {
                throw Fault(where, $"a level called '{name}' is already listed.");
            }
            var id = NewId(item, where);
            var level = new Level(_document, id, UniqueIdFor(item, id.Value), name) { Elevation = Millimetres(item, "elevation", where) ?? 0d };
            _document.Add(level);
            _levels.Add(name, level);
        }
        foreach (var (item, where) in Items(root, "materials"))
        {
            var name = item.ValueKind == JsonValueKind.String ? item.GetString()! : Required(Text(item, "name"), where, "name");
            if (_materials.ContainsKey(name))
            {
                throw Fault(where, $"a material called '{name}' is already listed.");
            }
            MaterialNamed(name, item.ValueKind == JsonValueKind.Object ? item : null, where);
        }
        ReadViews(root);

        ReadHosts(root, "walls", BuiltInCategory.OST_Walls, "Basic Wall");
        ReadHosts(root, "floors", BuiltInCategory.OST_Floors, "Floor");
        ReadHosts(root, "roofs", BuiltInCategory.OST_Roofs, "Basic Roof");
        ReadHosts(root, "ceilings", BuiltInCategory.OST_Ceilings, "Compound Ceiling");

        ReadCurves(root, "ducts");
        ReadCurves(root, "flexDucts");
        ReadCurves(root, "pipes");
        ReadCurves(root, "flexPipes");
        ReadCurves(root, "conduits");
        ReadCurves(root, "cableTrays");
        ReadFabricationParts(root);
        ReadFamilyInstances(root);
        ReadLinks(root);

        Resolve();

        var active = Text(root, "activeView");
        _document.ActiveView = active is null
            ? _views[0]
            : _views.Find(view => view.Name == active) ?? throw Fault("activeView", $"no view is called '{active}'.");
        return _document;
    }

    // ------------------------------------------------------------------
    // Sections
    // ------------------------------------------------------------------

    private void ReadWorksets(JsonElement root, bool workshared)
    {
        var listed = Items(root, "worksets");
        if (!workshared)
        {
            if (listed.Count > 0)
            {
                throw Fault("worksets", "only a workshared model (\"workshared\": true) has worksets.");
            }
            return;
        }
        var table = _document.GetWorksetTable();
        if (listed.Count == 0)
        {
            table.Add(new Workset(new WorksetId(0), "Workset1", WorksetKind.UserWorkset, true, true));
            _worksets.Add("Workset1", 0);
            return;
        }
        var next = 0;
        foreach (var (item, where) in listed)
        {
            var name = Required(Text(item, "name"), where, "name");
            var id = (int?)Number(item, "id", where) ?? next;
            if (_worksets.ContainsKey(name) || _worksets.ContainsValue(id))
            {
                throw Fault(where, $"the workset '{name}' (id {id}) repeats a name or id already listed.");
            }
            next = Math.Max(next, id + 1);
            table.Add(new Workset(new WorksetId(id), name, WorksetKind.UserWorkset, Bool(item, "open") ?? true, Bool(item, "visibleByDefault") ?? true));
            _worksets.Add(name, id);
        }
    }

    private void ReadViews(JsonElement root)
    {
        var listed = Items(root, "views");
        if (listed.Count == 0)
        {
            var id = NewId(null, "views");
            _views.Add(new View3D(_document, id, UniqueIdFor(null, id.Value), "{3D}", false, null));
            _document.Add(_views[0]);
            return;
        }
        foreach (var (item, where) in listed)
        {
            var name = Required(Text(item, "name"), where, "name");
            var typeName = Text(item, "type") ?? nameof(ViewType.ThreeD);
            if (!Enum.TryParse<ViewType>(typeName, false, out var viewType))
            {
                throw Fault(where, $"'{typeName}' is not a view type ({string.Join(", ", Enum.GetNames(typeof(ViewType)))}).");
            }
            var template = Bool(item, "template") ?? false;
            var id = NewId(item, where);
            var uniqueId = UniqueIdFor(item, id.Value);
            var section = BoxOf(item, "sectionBox", where);
            if (section is not null && viewType != ViewType.ThreeD)
            {
                throw Fault(where, "only a 3D view has a section box.");
            }
            View view = viewType switch
            {
                ViewType.ThreeD => new View3D(_document, id, uniqueId, name, template, section is null ? null : Placements.Box(section.Value.Min, section.Value.Max)),
                ViewType.Schedule => new TableView(_document, id, uniqueId, name, template),
                ViewType.DrawingSheet => new ViewSheet(_document, id, uniqueId, name, template),
                _ => new View(_document, id, uniqueId, name, viewType, template),
            };
            foreach (var category in Strings(item, "hiddenCategories", where))
            {
                view.HideCategory(CategoryNamed(category, where));
            }
            foreach (var (hidden, hiddenWhere) in Items(item, "hiddenElements", where))
            {
                view.HideElement(new ElementId(IdValue(hidden, hiddenWhere)));
            }
            foreach (var (linkView, linkWhere) in Items(item, "linkViews", where))
            {
                var link = (long)(Number(linkView, "link", linkWhere) ?? throw Fault(linkWhere, "\"link\" (a link's id) is required."));
                _pendingLinkViews.Add((view, link, Required(Text(linkView, "view"), linkWhere, "view"), linkWhere));
            }
            _views.Add(view);
            _document.Add(view);
        }
    }

    private void ReadHosts(JsonElement root, string section, BuiltInCategory category, string defaultFamily)
    {
        foreach (var (item, where) in Items(root, section))
        {
            var typeName = Required(Text(item, "type"), where, "type");
            var family = Text(item, "family") ?? defaultFamily;
            var type = (HostObjAttributes)TypeFor(section, family, typeName, item, where, (id, uniqueId) =>
            {
                var structure = ReadStructure(item, where);
                HostObjAttributes made = category switch
                {
                    BuiltInCategory.OST_Walls => new WallType(_document, id, uniqueId, typeName, family, structure),
                    BuiltInCategory.OST_Floors => new FloorType(_document, id, uniqueId, typeName, family, structure),
                    BuiltInCategory.OST_Roofs => new RoofType(_document, id, uniqueId, typeName, family, structure),
                    _ => new CeilingType(_document, id, uniqueId, typeName, family, structure),
                };
                if (structure is not null)
                {
                    foreach (var layer in structure.GetLayers())
                    {
                        made.AddMaterial(layer.MaterialId);
                    }
                }
                return made;
            });

            var box = BoxOf(item, "box", where) ?? throw Fault(where, "\"box\" is required.");
            var elementId = NewId(item, where);
            var uniqueElementId = UniqueIdFor(item, elementId.Value);
            var name = Text(item, "name") ?? typeName;
            Element element = category switch
            {
                BuiltInCategory.OST_Walls => new Wall(_document, elementId, uniqueElementId, name),
                BuiltInCategory.OST_Floors => new Floor(_document, elementId, uniqueElementId, name),
                BuiltInCategory.OST_Roofs => new RoofBase(_document, elementId, uniqueElementId, name),
                _ => new Ceiling(_document, elementId, uniqueElementId, name),
            };
            element.TypeId = type.Id;
            Common(element, item, where, category, box);
            var structureWidth = type.GetCompoundStructure()?.Width;
            foreach (var material in type.GetMaterialIds(false))
            {
                element.AddMaterial(material);
            }

            if (element is Wall wall)
            {
                var alongX = box.Max.X - box.Min.X >= box.Max.Y - box.Min.Y;
                wall.Width = structureWidth ?? (alongX ? box.Max.Y - box.Min.Y : box.Max.X - box.Min.X);
                var middleY = (box.Min.Y + box.Max.Y) / 2;
                var middleX = (box.Min.X + box.Max.X) / 2;
                wall.Location = new LocationCurve(alongX
                    ? Line.CreateBound(new XYZ(box.Min.X, middleY, box.Min.Z), new XYZ(box.Max.X, middleY, box.Min.Z))
                    : Line.CreateBound(new XYZ(middleX, box.Min.Y, box.Min.Z), new XYZ(middleX, box.Max.Y, box.Min.Z)));
                if (Bool(item, "structural") is { } structural)
                {
                    BuiltIn(wall, BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT, structural ? 1 : 0);
                }
            }
            else if (Has(item, "structural"))
            {
                throw Fault(where, "\"structural\" is only read on walls.");
            }
            if (element is Floor)
            {
                BuiltIn(element, BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM, structureWidth ?? box.Max.Z - box.Min.Z);
            }
            if ((element is Floor || element is Ceiling) && element.LevelId != ElementId.InvalidElementId)
            {
                BuiltIn(element, BuiltInParameter.LEVEL_PARAM, element.LevelId);
            }
            _document.Add(element);
        }
    }

    private CompoundStructure? ReadStructure(JsonElement item, string where)
    {
        var listed = Items(item, "layers", where);
        if (listed.Count == 0)
        {
            return null;
        }
        var layers = new List<CompoundStructureLayer>();
        var core = new List<int>();
        var structural = -1;
        foreach (var (layer, layerWhere) in listed)
        {
            var thickness = Millimetres(layer, "thickness", layerWhere) ?? throw Fault(layerWhere, "\"thickness\" is required.");
            if (thickness < 0)
            {
                throw Fault(layerWhere, "a layer cannot be thinner than nothing.");
            }
            var functionName = Text(layer, "function") ?? nameof(MaterialFunctionAssignment.Structure);
            if (!Enum.TryParse<MaterialFunctionAssignment>(functionName, true, out var function))
            {
                throw Fault(layerWhere, $"'{functionName}' is not a layer function ({string.Join(", ", Enum.GetNames(typeof(MaterialFunctionAssignment)))}).");
            }
            var material = Text(layer, "material") is { } materialName ? MaterialNamed(materialName, null, layerWhere).Id : ElementId.InvalidElementId;
            if (Bool(layer, "core") == true)
            {
                core.Add(layers.Count);
            }
            if (Bool(layer, "structural") == true && structural < 0)
            {
                structural = layers.Count;
            }
            layers.Add(new CompoundStructureLayer(thickness, function, material));
        }

        // With no layer marked as core, the core spans the structure layers, or every layer when none is one.
        if (core.Count == 0)
        {
            for (var index = 0; index < layers.Count; index++)
            {
                if (layers[index].Function == MaterialFunctionAssignment.Structure)
                {
                    core.Add(index);
                }
            }
        }
        var first = core.Count == 0 ? 0 : core[0];
        var last = core.Count == 0 ? layers.Count - 1 : core[core.Count - 1];
        if (structural < 0)
        {
            for (var index = first; index <= last; index++)
            {
                if (layers[index].Function == MaterialFunctionAssignment.Structure)
                {
                    structural = index;
                    break;
                }
            }
        }
        return new CompoundStructure(layers, first, last, structural);
    }

    private void ReadCurves(JsonElement root, string section)
    {
        foreach (var (item, where) in Items(root, section))
        {
            var start = PointOf(item, "start", where) ?? throw Fault(where, "\"start\" is required.");
            var end = PointOf(item, "end", where) ?? throw Fault(where, "\"end\" is required.");
            if (start.DistanceTo(end) <= 0)
            {
                throw Fault(where, "the start and the end are the same point.");
            }
            var diameter = Millimetres(item, "diameter", where);
            var width = Millimetres(item, "width", where);
            var height = Millimetres(item, "height", where);
            var round = diameter is not null;
            var roundOnly = section is "pipes" or "flexPipes" or "conduits";
            if (round == (width is not null || height is not null) || (!round && (width is null || height is null)))
            {
                throw Fault(where, "give either \"diameter\" or both \"width\" and \"height\".");
            }
            if (roundOnly && !round)
            {
                throw Fault(where, "a pipe or conduit is sized by its \"diameter\".");
            }
            if (section == "cableTrays" && round)
            {
                throw Fault(where, "a cable tray is sized by its \"width\" and \"height\".");
            }
            var outer = Millimetres(item, "outerDiameter", where) ?? diameter;
            if (Has(item, "outerDiameter") && !(section is "pipes" or "flexPipes" or "conduits"))
            {
                throw Fault(where, "only pipes and conduits have an \"outerDiameter\".");
            }
            var across = round ? outer!.Value : width!.Value;
            var up = round ? outer!.Value : height!.Value;

            var (category, defaultFamily) = section switch
            {
                "ducts" => (BuiltInCategory.OST_DuctCurves, round ? "Round Duct" : "Rectangular Duct"),
                "flexDucts" => (BuiltInCategory.OST_FlexDuctCurves, round ? "Flex Duct Round" : "Flex Duct Rectangular"),
                "pipes" => (BuiltInCategory.OST_PipeCurves, "Pipe Types"),
                "flexPipes" => (BuiltInCategory.OST_FlexPipeCurves, "Flex Pipe Types"),
                "conduits" => (BuiltInCategory.OST_Conduit, "Conduit with Fittings"),
                _ => (BuiltInCategory.OST_CableTray, "Cable Tray with Fittings"),
            };
            var typeName = Text(item, "type") ?? "Default";
            var family = Text(item, "family") ?? defaultFamily;
            var type = TypeFor(section, family, typeName, item, where, (id, uniqueId) => new ElementType(_document, id, uniqueId, typeName, family));

            var elementId = NewId(item, where);
            var uniqueElementId = UniqueIdFor(item, elementId.Value);
            var name = Text(item, "name") ?? typeName;
            MEPCurve curve = section switch
            {
                "ducts" => new Duct(_document, elementId, uniqueElementId, name),
                "flexDucts" => new FlexDuct(_document, elementId, uniqueElementId, name),
                "pipes" => new Pipe(_document, elementId, uniqueElementId, name),
                "flexPipes" => new FlexPipe(_document, elementId, uniqueElementId, name),
                "conduits" => new Conduit(_document, elementId, uniqueElementId, name),
                _ => new CableTray(_document, elementId, uniqueElementId, name),
            };
            curve.TypeId = type.Id;
            Common(curve, item, where, category, Swept(start, end, across, up));
            curve.Location = new LocationCurve(Line.CreateBound(start, end));
            if (Text(item, "material") is { } material)
            {
                curve.AddMaterial(MaterialNamed(material, null, where).Id);
            }
            ReadSystem(curve, item);

            switch (section)
            {
                case "pipes":
                case "flexPipes":
                    BuiltIn(curve, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, diameter!.Value);
                    BuiltIn(curve, BuiltInParameter.RBS_PIPE_OUTER_DIAMETER, outer!.Value);
                    break;
                case "conduits":
                    BuiltIn(curve, BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM, diameter!.Value);
                    BuiltIn(curve, BuiltInParameter.RBS_CONDUIT_OUTER_DIAM_PARAM, outer!.Value);
                    break;
                case "cableTrays":
                    BuiltIn(curve, BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM, width!.Value);
                    BuiltIn(curve, BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM, height!.Value);
                    break;
                default:
                    if (round)
                    {
                        BuiltIn(curve, BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, diameter!.Value);
                    }
                    else
                    {
                        BuiltIn(curve, BuiltInParameter.RBS_CURVE_WIDTH_PARAM, width!.Value);
                        BuiltIn(curve, BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, height!.Value);
                    }
                    break;
            }

            // A connector at each end, facing out of the run, sized like the run.
            var direction = end.Subtract(start);
            curve.Connectors.Add(EndConnector(curve, start, direction.Multiply(-1), round, diameter, width, height));
            curve.Connectors.Add(EndConnector(curve, end, direction, round, diameter, width, height));
            Joins(curve, item, where);
            _document.Add(curve);

            if (Object(item, "insulation", where) is { } insulation)
            {
                var lining = section switch
                {
                    "pipes" or "flexPipes" => BuiltInCategory.OST_PipeInsulations,
                    "ducts" or "flexDucts" => BuiltInCategory.OST_DuctInsulations,
                    _ => throw Fault(where, "Revit holds insulation as an element only on pipes and ducts."),
                };
                var thickness = Millimetres(insulation, "thickness", where + ".insulation") ?? throw Fault(where + ".insulation", "\"thickness\" is required.");
                AddInsulation(curve, insulation, where + ".insulation", lining, thickness, Swept(start, end, across + 2 * thickness, up + 2 * thickness));
            }
        }
    }

    private void ReadFabricationParts(JsonElement root)
    {
        foreach (var (item, where) in Items(root, "fabricationParts"))
        {
            var category = CategoryNamed(Required(Text(item, "category"), where, "category"), where);
            var start = PointOf(item, "start", where);
            var end = PointOf(item, "end", where);
            if ((start is null) != (end is null))
            {
                throw Fault(where, "a straight needs both \"start\" and \"end\".");
            }
            var diameter = Millimetres(item, "diameter", where);
            var width = Millimetres(item, "width", where);
            var height = Millimetres(item, "height", where);
            var round = diameter is not null;
            if (round && (width is not null || height is not null))
            {
                throw Fault(where, "give either \"diameter\" or \"width\" and \"height\", not both.");
            }
            if ((width is null) != (height is null))
            {
                throw Fault(where, "give both \"width\" and \"height\".");
            }
            if (start is not null && diameter is null && width is null)
            {
                throw Fault(where, "a straight needs its size: \"diameter\" or \"width\" and \"height\".");
            }
            var insulation = Object(item, "insulation", where);
            var insulationThickness = insulation is { } wrap ? Millimetres(wrap, "thickness", where + ".insulation") ?? 0d : 0d;
            var insulationType = insulation is { } named ? Text(named, "type") ?? Text(named, "material") ?? "Insulation" : string.Empty;

            ElementType? type = null;
            if (Text(item, "type") is { } typeName)
            {
                var family = Text(item, "family") ?? "MEP Fabrication Part";
                type = TypeFor("fabricationParts", family, typeName, item, where, (id, uniqueId) => new ElementType(_document, id, uniqueId, typeName, family));
            }
            var elementId = NewId(item, where);
            var part = new FabricationPart(
                _document,
                elementId,
                UniqueIdFor(item, elementId.Value),
                Text(item, "name") ?? type?.Name ?? _document.CategoryOf(category).Name,
                Bool(item, "straight") ?? start is not null,
                insulationThickness,
                insulationType);
            if (type is not null)
            {
                part.TypeId = type.Id;
            }

            (XYZ Min, XYZ Max)? box = BoxOf(item, "box", where);
            if (start is not null && end is not null)
            {
                if (box is not null)
                {
                    throw Fault(where, "a straight's box is swept from its line; give \"start\" and \"end\" or \"box\".");
                }
                var across = round ? diameter!.Value : width!.Value;
                var up = round ? diameter!.Value : height!.Value;
                box = Swept(start, end, across, up);
                part.Location = new LocationCurve(Line.CreateBound(start, end));
                var direction = end.Subtract(start);
                part.Connectors.Add(EndConnector(part, start, direction.Multiply(-1), round, diameter, width, height));
                part.Connectors.Add(EndConnector(part, end, direction, round, diameter, width, height));
            }
            Common(part, item, where, category, box);
            part.Connectors.AddRange(ReadConnectors(part, item, where, box is { } centred ? Centre(centred) : null));
            ReadSystem(part, item);
            Joins(part, item, where);
            _document.Add(part);
        }
    }

    private void ReadFamilyInstances(JsonElement root)
    {
        foreach (var (item, where) in Items(root, "familyInstances"))
        {
            var familyName = Required(Text(item, "family"), where, "family");
            var typeName = Required(Text(item, "type"), where, "type");
            var category = CategoryNamed(Required(Text(item, "category"), where, "category"), where);
            var symbol = (FamilySymbol)TypeFor("familyInstances", familyName, typeName, item, where, (id, uniqueId) =>
            {
                if (!_families.TryGetValue(familyName, out var family))
                {
                    var familyId = NewId(null, where);
                    // A family has no category of its own here (Revit keeps it as FamilyCategory), so collectors by category find its instances only.
                    family = new Family(_document, familyId, UniqueIdFor(null, familyId.Value), familyName);
                    _document.Add(family);
                    _families.Add(familyName, family);
                }
                return new FamilySymbol(_document, id, uniqueId, typeName, family) { Category = _document.CategoryOf(category) };
            });

            var box = BoxOf(item, "box", where);
            var point = PointOf(item, "point", where) ?? (box is { } centred ? Centre(centred) : null);
            var elementId = NewId(item, where);
            var instance = new FamilyInstance(_document, elementId, UniqueIdFor(item, elementId.Value), Text(item, "name") ?? typeName, symbol)
            {
                TypeId = symbol.Id,
            };
            Common(instance, item, where, category, box);
            if (point is not null)
            {
                instance.Location = new LocationPoint(point);
                instance.Placement = Placements.Translation(point);
            }
            if (instance.LevelId != ElementId.InvalidElementId)
            {
                BuiltIn(instance, BuiltInParameter.FAMILY_LEVEL_PARAM, instance.LevelId);
            }
            if (Number(item, "host", where) is { } host)
            {
                _pendingHosts.Add((instance, (long)host, where));
            }
            var connectors = ReadConnectors(instance, item, where, point);
            if (connectors.Count > 0)
            {
                instance.MEPModel = new MEPModel(new ConnectorManager(connectors));
            }
            ReadSystem(instance, item);
            Joins(instance, item, where);
            _document.Add(instance);

            if (Object(item, "insulation", where) is { } insulation)
            {
                var lining = category switch
                {
                    BuiltInCategory.OST_PipeFitting or BuiltInCategory.OST_PipeAccessory => BuiltInCategory.OST_PipeInsulations,
                    BuiltInCategory.OST_DuctFitting or BuiltInCategory.OST_DuctAccessory => BuiltInCategory.OST_DuctInsulations,
                    _ => throw Fault(where, "Revit holds insulation as an element only on pipe and duct fittings and accessories."),
                };
                var thickness = Millimetres(insulation, "thickness", where + ".insulation") ?? throw Fault(where + ".insulation", "\"thickness\" is required.");
                if (box is not { } fitted)
                {
                    throw Fault(where, "an insulated fitting needs a \"box\".");
                }
                var grow = new XYZ(thickness, thickness, thickness);
                AddInsulation(instance, insulation, where + ".insulation", lining, thickness, (fitted.Min.Subtract(grow), fitted.Max.Add(grow)));
            }
        }
    }

    private void ReadLinks(JsonElement root)
    {
        foreach (var (item, where) in Items(root, "links"))
        {
            var relative = Required(Text(item, "path"), where, "path");
            var full = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(_path)!, relative));
            var typeName = Text(item, "name") ?? Path.GetFileName(full);
            var type = TypeFor("links", "Linked Revit Model", typeName, item, where, (id, uniqueId) => new RevitLinkType(_document, id, uniqueId, typeName));
            _placements[typeName] = _placements.TryGetValue(typeName, out var placed) ? placed + 1 : 1;

            var elementId = NewId(item, where);
            var instance = new RevitLinkInstance(_document, elementId, UniqueIdFor(item, elementId.Value), typeName + " : " + _placements[typeName].ToString(CultureInfo.InvariantCulture))
            {
                TypeId = type.Id,
            };
            Common(instance, item, where, BuiltInCategory.OST_RvtLinks, null);
            var translation = PointOf(item, "translation", where) ?? new XYZ(0, 0, 0);
            var degrees = Number(item, "rotation", where) ?? 0d;
            instance.Placement = Placements.TurnThenMove(degrees * Math.PI / 180d, translation);

            // A link inside a linked file is not loaded: only the host's own links are read.
            if (!_isLinked && (Bool(item, "loaded") ?? true))
            {
                if (!_links.TryGetValue(full, out var linked))
                {
                    linked = new ModelFileReader(full, _application, true, _links).Read();
                    _links.Add(full, linked);
                }
                instance.LinkDocument = linked;
            }
            _document.Add(instance);
        }
    }

    /// <summary>Hosts, joins between connectors, and views of links, which can name what comes later in the file.</summary>
    private void Resolve()
    {
        foreach (var (instance, hostId, where) in _pendingHosts)
        {
            instance.Host = _document.GetElement(new ElementId(hostId)) ?? throw Fault(where, $"the host {hostId} is not in the model.");
        }
        foreach (var (element, otherId, where) in _pendingJoins)
        {
            var other = _document.GetElement(new ElementId(otherId)) ?? throw Fault(where, $"\"connectedTo\" names {otherId}, which is not in the model.");
            Join(element, other, where);
        }
        foreach (var (view, linkId, viewName, where) in _pendingLinkViews)
        {
            if (_document.GetElement(new ElementId(linkId)) is not RevitLinkInstance link)
            {
                throw Fault(where, $"{linkId} is not a link.");
            }
            var shownThrough = ElementId.InvalidElementId;
            if (link.LinkDocument is { } linked)
            {
                foreach (var element in linked.Elements)
                {
                    if (element is View candidate && candidate.Name == viewName)
                    {
                        shownThrough = candidate.Id;
                        break;
                    }
                }
                if (shownThrough == ElementId.InvalidElementId)
                {
                    throw Fault(where, $"the linked model has no view called '{viewName}'.");
                }
            }
            view.SetLinkOverrides(link.Id, new RevitLinkGraphicsSettings(LinkVisibility.ByLinkView, shownThrough));
        }
    }

    // ------------------------------------------------------------------
    // Parts of elements
    // ------------------------------------------------------------------

    /// <summary>What every element takes: category, box, level, workset, phase, design option, materials, parameters.</summary>
    private void Common(Element element, JsonElement item, string where, BuiltInCategory category, (XYZ Min, XYZ Max)? box)
    {
        element.Category = _document.CategoryOf(category);
        if (box is { } occupied)
        {
            element.AddBox(occupied.Min, occupied.Max);
        }
        if (Text(item, "level") is { } levelName)
        {
            element.LevelId = (_levels.TryGetValue(levelName, out var level) ? level : throw Fault(where, $"no level is called '{levelName}'.")).Id;
        }
        if (Text(item, "workset") is { } worksetName)
        {
            if (!_document.IsWorkshared)
            {
                throw Fault(where, "the model is not workshared, so it has no worksets.");
            }
            element.WorksetId = new WorksetId(_worksets.TryGetValue(worksetName, out var workset) ? workset : throw Fault(where, $"no workset is called '{worksetName}'."));
        }
        else if (_document.IsWorkshared)
        {
            var first = int.MaxValue;
            foreach (var id in _worksets.Values)
            {
                first = Math.Min(first, id);
            }
            element.WorksetId = new WorksetId(first);
        }
        if (Text(item, "phase") is { } phaseName)
        {
            element.CreatedPhaseId = PhaseNamed(phaseName).Id;
            BuiltIn(element, BuiltInParameter.PHASE_CREATED, element.CreatedPhaseId);
        }
        if (Text(item, "designOption") is { } optionName)
        {
            element.DesignOption = OptionNamed(optionName);
        }
        foreach (var material in Strings(item, "materials", where))
        {
            element.AddMaterial(MaterialNamed(material, null, where).Id);
        }
        if (item.TryGetProperty("parameters", out var parameters))
        {
            AddNamedParameters(element, parameters, where + ".parameters");
        }
    }

    private void ReadSystem(Element element, JsonElement item)
    {
        if (Text(item, "system") is { } system)
        {
            BuiltIn(element, BuiltInParameter.RBS_SYSTEM_NAME_PARAM, system);
        }
        if (Text(item, "classification") is { } classification)
        {
            BuiltIn(element, BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, classification);
        }
    }

    private void AddInsulation(Element host, JsonElement insulation, string where, BuiltInCategory category, double thickness, (XYZ Min, XYZ Max) box)
    {
        if (thickness <= 0)
        {
            throw Fault(where, "insulation needs a thickness.");
        }
        var materialName = Text(insulation, "material");
        var typeName = Text(insulation, "type") ?? materialName ?? "Insulation";
        var family = category == BuiltInCategory.OST_PipeInsulations ? "Pipe Insulation" : "Duct Insulation";
        var type = TypeFor("insulation", family, typeName, insulation, where, (id, uniqueId) => new ElementType(_document, id, uniqueId, typeName, family));
        var id = NewId(insulation, where);
        var lining = new InsulationLiningBase(_document, id, UniqueIdFor(insulation, id.Value), typeName, host.Id, thickness)
        {
            TypeId = type.Id,
            Category = _document.CategoryOf(category),
            LevelId = host.LevelId,
            WorksetId = host.WorksetId,
            CreatedPhaseId = host.CreatedPhaseId,
            DesignOption = host.DesignOption,
        };
        lining.AddBox(box.Min, box.Max);
        if (materialName is not null)
        {
            lining.AddMaterial(MaterialNamed(materialName, null, where).Id);
        }
        _document.Add(lining);
    }

    private List<Connector> ReadConnectors(Element owner, JsonElement item, string where, XYZ? point)
    {
        var connectors = new List<Connector>();
        foreach (var (connector, connectorWhere) in Items(item, "connectors", where))
        {
            var shapeName = Required(Text(connector, "shape"), connectorWhere, "shape");
            if (!Enum.TryParse<ConnectorProfileType>(shapeName, true, out var shape) || !Enum.IsDefined(typeof(ConnectorProfileType), shape))
            {
                throw Fault(connectorWhere, "\"shape\" is Round or Rectangular.");
            }
            var diameter = Millimetres(connector, "diameter", connectorWhere);
            var width = Millimetres(connector, "width", connectorWhere);
            var height = Millimetres(connector, "height", connectorWhere);
            if (shape == ConnectorProfileType.Round ? diameter is null : width is null || height is null)
            {
                throw Fault(connectorWhere, shape == ConnectorProfileType.Round ? "a round connector needs its \"diameter\"." : "a rectangular connector needs \"width\" and \"height\".");
            }
            var origin = PointOf(connector, "origin", connectorWhere) ?? point ?? throw Fault(connectorWhere, "\"origin\" is required where the element has no point.");
            var direction = Vector(connector, "direction", connectorWhere) ?? XYZ.BasisZ;
            connectors.Add(new Connector(owner, origin, direction, shape, (diameter ?? 0d) / 2d, width ?? 0d, height ?? 0d));
        }
        return connectors;
    }

    private static Connector EndConnector(Element owner, XYZ origin, XYZ direction, bool round, double? diameter, double? width, double? height) =>
        round
            ? new Connector(owner, origin, direction, ConnectorProfileType.Round, diameter!.Value / 2d, 0d, 0d)
            : new Connector(owner, origin, direction, ConnectorProfileType.Rectangular, 0d, width!.Value, height!.Value);

    private void Joins(Element element, JsonElement item, string where)
    {
        foreach (var (other, otherWhere) in Items(item, "connectedTo", where))
        {
            _pendingJoins.Add((element, IdValue(other, otherWhere), otherWhere));
        }
    }

    /// <summary>Joins the nearest pair of free connectors of two elements (or the nearest pair, when none is free).</summary>
    private void Join(Element element, Element other, string where)
    {
        var mine = ConnectorsOf(element);
        var theirs = ConnectorsOf(other);
        if (mine.Count == 0 || theirs.Count == 0)
        {
            throw Fault(where, $"{element.Id} and {other.Id} cannot be joined: one of them has no connectors.");
        }
        Connector? bestMine = null;
        Connector? bestTheirs = null;
        var best = double.MaxValue;
        foreach (var freeOnly in new[] { true, false })
        {
            foreach (var a in mine)
            {
                foreach (var b in theirs)
                {
                    if (freeOnly && (a.IsConnected || b.IsConnected))
                    {
                        continue;
                    }
                    var distance = a.Origin.DistanceTo(b.Origin);
                    if (distance < best)
                    {
                        (best, bestMine, bestTheirs) = (distance, a, b);
                    }
                }
            }
            if (bestMine is not null)
            {
                break;
            }
        }
        bestMine!.Join(bestTheirs!);
    }

    private static List<Connector> ConnectorsOf(Element element) => element switch
    {
        MEPCurve curve => curve.Connectors,
        FabricationPart part => part.Connectors,
        FamilyInstance { MEPModel: { } model } => ConnectorList(model.ConnectorManager.Connectors),
        _ => new List<Connector>(),
    };

    private static List<Connector> ConnectorList(ConnectorSet set)
    {
        var list = new List<Connector>();
        foreach (Connector connector in set)
        {
            list.Add(connector);
        }
        return list;
    }

    /// <summary>
    /// The box a section <paramref name="across"/> wide and <paramref name="up"/> high sweeps from
    /// <paramref name="start"/> to <paramref name="end"/>. The width lies level and square to the line (along X for
    /// a vertical line), the height square to both.
    /// </summary>
    private static (XYZ Min, XYZ Max) Swept(XYZ start, XYZ end, double across, double up)
    {
        var along = end.Subtract(start).Normalize();
        var level = XYZ.BasisZ.CrossProduct(along);
        var side = level.GetLength() < 1e-9 ? XYZ.BasisX : level.Normalize();
        var top = along.CrossProduct(side).Normalize();
        var halfSide = side.Multiply(across / 2d);
        var halfTop = top.Multiply(up / 2d);
        // In Revit a pipe or duct has solid geometry that follows its section. Here only the
        // axis-aligned box holding the section's four corners at both ends is kept. So a round run
        // of diameter d along X gets the box from start to end in X, with ±d/2 in Y and in Z: a
        // square d by d section that encloses the cylinder.
        var min = new XYZ(double.MaxValue, double.MaxValue, double.MaxValue);
        var max = new XYZ(double.MinValue, double.MinValue, double.MinValue);
        foreach (var centre in new[] { start, end })
        {
            foreach (var s in new[] { -1d, 1d })
            {
                foreach (var t in new[] { -1d, 1d })
                {
                    var corner = centre.Add(halfSide.Multiply(s)).Add(halfTop.Multiply(t));
                    min = new XYZ(Math.Min(min.X, corner.X), Math.Min(min.Y, corner.Y), Math.Min(min.Z, corner.Z));
                    max = new XYZ(Math.Max(max.X, corner.X), Math.Max(max.Y, corner.Y), Math.Max(max.Z, corner.Z));
                }
            }
        }
        return (min, max);
    }

    private static XYZ Centre((XYZ Min, XYZ Max) box) => box.Min.Add(box.Max).Multiply(0.5);

    // ------------------------------------------------------------------
    // Types, named elements, parameters
    // ------------------------------------------------------------------

    /// <summary>The type called <paramref name="typeName"/> of <paramref name="family"/>, made (with its type parameters) the first time.</summary>
    private ElementType TypeFor(string kind, string family, string typeName, JsonElement item, string where, Func<ElementId, string, ElementType> make)
    {
        var key = kind + "|" + family + "|" + typeName;
        if (!_types.TryGetValue(key, out var type))
        {
            var id = NewId(null, where);
            type = make(id, UniqueIdFor(null, id.Value));
            _document.Add(type);
            _types.Add(key, type);
        }
        if (item.ValueKind == JsonValueKind.Object && item.TryGetProperty("typeParameters", out var parameters))
        {
            AddNamedParameters(type, parameters, where + ".typeParameters");
        }
        return type;
    }

    private Material MaterialNamed(string name, JsonElement? item, string where)
    {
        if (!_materials.TryGetValue(name, out var material))
        {
            var id = NewId(item, where);
            material = new Material(_document, id, UniqueIdFor(item, id.Value), name);
            _document.Add(material);
            _materials.Add(name, material);
        }
        return material;
    }

    private Phase PhaseNamed(string name)
    {
        if (!_phases.TryGetValue(name, out var phase))
        {
            var id = NewId(null, "phases");
            phase = new Phase(_document, id, UniqueIdFor(null, id.Value), name);
            _document.Add(phase);
            _phases.Add(name, phase);
        }
        return phase;
    }

    private DesignOption OptionNamed(string name)
    {
        if (!_options.TryGetValue(name, out var option))
        {
            var id = NewId(null, "designOptions");
            option = new DesignOption(_document, id, UniqueIdFor(null, id.Value), name);
            _document.Add(option);
            _options.Add(name, option);
        }
        return option;
    }

    private BuiltInCategory CategoryNamed(string name, string where) =>
        Enum.TryParse<BuiltInCategory>(name, false, out var category) && Enum.IsDefined(typeof(BuiltInCategory), category)
            ? category
            : throw Fault(where, $"'{name}' is not a category this stand-in knows (a BuiltInCategory name such as OST_GenericModel).");

    /// <summary>Gives the element a built-in parameter with a value: a length in feet (double), an int, text or an element id.</summary>
    private void BuiltIn(Element element, BuiltInParameter parameter, object value)
    {
        var (name, spec, readOnly) = BuiltIns[parameter];
        if (element.get_Parameter(parameter) is not null)
        {
            throw new InvalidOperationException($"{element.Id} already has {parameter}.");
        }
        element.AddParameter(DefinitionFor(name, spec, parameter), Parameter.StorageOf(spec), readOnly, parameter).Assign(value);
    }

    /// <summary>Adds the parameters the model file names; a name the element already has keeps its first value.</summary>
    private void AddNamedParameters(Element element, JsonElement parameters, string where)
    {
        if (parameters.ValueKind != JsonValueKind.Object)
        {
            throw Fault(where, "parameters are an object of names and values.");
        }
        foreach (var property in parameters.EnumerateObject())
        {
            if (element.LookupParameter(property.Name) is not null)
            {
                continue;
            }
            var (spec, value, readOnly) = ParameterValue(property.Value, where + "." + property.Name);
            element.AddParameter(DefinitionFor(property.Name, spec, BuiltInParameter.INVALID), Parameter.StorageOf(spec), readOnly).Assign(value);
        }
    }

    private (ForgeTypeId Spec, object Value, bool ReadOnly) ParameterValue(JsonElement value, string where)
    {
        switch (value.ValueKind)
        {
            case JsonValueKind.String:
                return (SpecTypeId.String.Text, value.GetString()!, false);
            case JsonValueKind.True:
            case JsonValueKind.False:
                return (SpecTypeId.Boolean.YesNo, value.GetBoolean() ? 1 : 0, false);
            case JsonValueKind.Number:
                return (SpecTypeId.Length, value.GetDouble() / MillimetresPerFoot, false);
            case JsonValueKind.Object:
                var readOnly = Bool(value, "readOnly") ?? false;
                foreach (var property in value.EnumerateObject())
                {
                    switch (property.Name)
                    {
                        case "readOnly":
                            continue;
                        case "length":
                            return (SpecTypeId.Length, NumberOf(property.Value, where) / MillimetresPerFoot, readOnly);
                        case "number":
                            return (SpecTypeId.Number, NumberOf(property.Value, where), readOnly);
                        case "integer":
                            return (SpecTypeId.Integer, property.Value.TryGetInt32(out var whole) ? whole : throw Fault(where, "\"integer\" is a whole number."), readOnly);
                        case "yesNo":
                            return (SpecTypeId.Boolean.YesNo, property.Value.ValueKind switch
                            {
                                JsonValueKind.True => 1,
                                JsonValueKind.False => 0,
                                _ => throw Fault(where, "\"yesNo\" is true or false."),
                            }, readOnly);
                        case "text":
                            return (SpecTypeId.String.Text, property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString()! : throw Fault(where, "\"text\" is a string."), readOnly);
                        case "element":
                            return (SpecTypeId.Reference, new ElementId(IdValue(property.Value, where)), readOnly);
                    }
                }
                throw Fault(where, "a parameter object gives one of length, number, integer, yesNo, text or element.");
            default:
                throw Fault(where, "a parameter is text, true/false, a length in mm, or an object.");
        }
    }

    /// <summary>One definition per parameter name and data type, shared by every element that has it.</summary>
    private InternalDefinition DefinitionFor(string name, ForgeTypeId spec, BuiltInParameter builtIn)
    {
        var key = name + "|" + spec + "|" + (int)builtIn;
        if (!_definitions.TryGetValue(key, out var definition))
        {
            definition = new InternalDefinition(name, spec, builtIn);
            _definitions.Add(key, definition);
        }
        return definition;
    }

    // ------------------------------------------------------------------
    // Ids
    // ------------------------------------------------------------------

    /// <summary>Every "id" the file states, so that assigned ids never take one.</summary>
    private void CollectStatedIds(JsonElement root)
    {
        foreach (var section in ElementSections)
        {
            foreach (var (item, where) in Items(root, section))
            {
                if (item.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }
                if (Number(item, "id", where) is { } id)
                {
                    _statedIds.Add((long)id);
                }
                if (Object(item, "insulation", where) is { } insulation && Number(insulation, "id", where) is { } insulationId)
                {
                    _statedIds.Add((long)insulationId);
                }
            }
        }
    }

    /// <summary>The element's stated id, or the next id nothing states.</summary>
    private ElementId NewId(JsonElement? item, string where)
    {
        if (item is { ValueKind: JsonValueKind.Object } stated && Number(stated, "id", where) is { } given)
        {
            var value = (long)given;
            if (value <= 0 || value != given)
            {
                throw Fault(where, "an id is a whole number above 0.");
            }
            if (_document.HasElement(value))
            {
                throw Fault(where, $"the id {value} is already used.");
            }
            return new ElementId(value);
        }
        while (_statedIds.Contains(_nextId) || _document.HasElement(_nextId))
        {
            _nextId++;
        }
        return new ElementId(_nextId++);
    }

    /// <summary>The stated unique id, or the creation GUID and the id, as Revit forms them.</summary>
    private string UniqueIdFor(JsonElement? item, long id)
    {
        if (item is { ValueKind: JsonValueKind.Object } stated && Text(stated, "uniqueId") is { } given)
        {
            return given;
        }
        // Revit forms a unique id from the GUID of the editing session that made the element, a
        // hyphen, and the id as eight hex digits. Here the first part is always the document's
        // creation GUID, so every element of one file shares it. For example, id 26 gives the
        // creation GUID followed by "-0000001a".
        return _document.CreationGUID.ToString("D") + "-" + id.ToString("x8", CultureInfo.InvariantCulture);
    }

    // ------------------------------------------------------------------
    // JSON reading
    // ------------------------------------------------------------------

    private List<(JsonElement Item, string Where)> Items(JsonElement owner, string key, string? where = null)
    {
        var items = new List<(JsonElement, string)>();
        if (owner.ValueKind != JsonValueKind.Object || !owner.TryGetProperty(key, out var list) || list.ValueKind == JsonValueKind.Null)
        {
            return items;
        }
        var path = where is null ? key : where + "." + key;
        if (list.ValueKind != JsonValueKind.Array)
        {
            throw Fault(path, "this is a list ([...]).");
        }
        var index = 0;
        foreach (var item in list.EnumerateArray())
        {
            items.Add((item, path + "[" + index.ToString(CultureInfo.InvariantCulture) + "]"));
            index++;
        }
        return items;
    }

    private List<string> Strings(JsonElement owner, string key, string where)
    {
        var strings = new List<string>();
        foreach (var (item, itemWhere) in Items(owner, key, where == key ? null : where))
        {
            strings.Add(item.ValueKind == JsonValueKind.String ? item.GetString()! : throw Fault(itemWhere, "this is text."));
        }
        return strings;
    }

    private static bool Has(JsonElement owner, string key) =>
        owner.ValueKind == JsonValueKind.Object && owner.TryGetProperty(key, out var value) && value.ValueKind != JsonValueKind.Null;

    private string? Text(JsonElement owner, string key)
    {
        if (!Has(owner, key))
        {
            return null;
        }
        var value = owner.GetProperty(key);
        return value.ValueKind == JsonValueKind.String ? value.GetString() : throw Fault(key, "this is text.");
    }

    private bool? Bool(JsonElement owner, string key)
    {
        if (!Has(owner, key))
        {
            return null;
        }
        return owner.GetProperty(key).ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => throw Fault(key, "this is true or false."),
        };
    }

    private double? Number(JsonElement owner, string key, string where) =>
        Has(owner, key) ? NumberOf(owner.GetProperty(key), where + "." + key) : null;

    private double NumberOf(JsonElement value, string where) =>
        value.ValueKind == JsonValueKind.Number ? value.GetDouble() : throw Fault(where, "this is a number.");

    private long IdValue(JsonElement value, string where)
    {
        var number = NumberOf(value, where);
        return number == Math.Floor(number) && number > 0 ? (long)number : throw Fault(where, "an id is a whole number above 0.");
    }

    /// <summary>A length stated in millimetres, in feet.</summary>
    private double? Millimetres(JsonElement owner, string key, string where) =>
        Number(owner, key, where) is { } millimetres ? millimetres / MillimetresPerFoot : null;

    private JsonElement? Object(JsonElement owner, string key, string where)
    {
        if (!Has(owner, key))
        {
            return null;
        }
        var value = owner.GetProperty(key);
        return value.ValueKind == JsonValueKind.Object ? value : throw Fault(where + "." + key, "this is an object ({...}).");
    }

    /// <summary>A point stated in millimetres, in feet.</summary>
    private XYZ? PointOf(JsonElement owner, string key, string where) =>
        Vector(owner, key, where) is { } millimetres ? millimetres.Multiply(1 / MillimetresPerFoot) : null;

    private XYZ? Vector(JsonElement owner, string key, string where)
    {
        if (!Has(owner, key))
        {
            return null;
        }
        var value = owner.GetProperty(key);
        if (value.ValueKind != JsonValueKind.Array || value.GetArrayLength() != 3)
        {
            throw Fault(where + "." + key, "a point is [x, y, z].");
        }
        return new XYZ(NumberOf(value[0], where), NumberOf(value[1], where), NumberOf(value[2], where));
    }

    private (XYZ Min, XYZ Max)? BoxOf(JsonElement owner, string key, string where)
    {
        var box = Object(owner, key, where);
        if (box is not { } given)
        {
            return null;
        }
        var min = PointOf(given, "min", where + "." + key) ?? throw Fault(where + "." + key, "\"min\" is required.");
        var max = PointOf(given, "max", where + "." + key) ?? throw Fault(where + "." + key, "\"max\" is required.");
        if (min.X > max.X || min.Y > max.Y || min.Z > max.Z)
        {
            throw Fault(where + "." + key, "\"min\" must not exceed \"max\" on any axis.");
        }
        return (min, max);
    }

    private Guid GuidOr(JsonElement owner, string key, string seed)
    {
        if (Text(owner, key) is { } text)
        {
            return Guid.TryParse(text, out var guid) ? guid : throw Fault(key, "this is a GUID.");
        }
        // A GUID derived from the file's name, so the same file gives the same identity every session.
        return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(seed)));
    }

    private string Required(string? value, string where, string key) =>
        string.IsNullOrWhiteSpace(value) ? throw Fault(where, $"\"{key}\" is required.") : value;

    private InvalidDataException Fault(string where, string message) => new($"{_path}: {where}: {message}");
}
