// A plain stand-in for Revit's API (Autodesk.Revit.DB.Element): only the members the add-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB;

/// <summary>
/// An element of a document, read from its model file. Its parameters, and the extensible-storage entities
/// set on it, keep their values in memory for the session; its geometry is its box (or boxes).
/// </summary>
public class Element
{
    private readonly List<Parameter> _parameters = new();

    /// <summary>Parameters of project bindings, made the first time the element is asked for them.</summary>
    private readonly Dictionary<Definition, Parameter> _boundParameters = new();

    private readonly Dictionary<Guid, Entity> _entities = new();

    /// <summary>The boxes the element occupies, in its document's coordinates (feet).</summary>
    private readonly List<BoundingBoxXYZ> _boxes = new();

    private readonly List<ElementId> _materialIds = new();

    internal Element(Document document, ElementId id, string uniqueId, string name)
    {
        Document = document;
        Id = id;
        UniqueId = uniqueId;
        Name = name;
    }

    /// <summary>The document the element belongs to.</summary>
    public Document Document { get; }

    /// <summary>The element's id within its document.</summary>
    public ElementId Id { get; }

    /// <summary>The element's id that stays the same across sessions.</summary>
    public string UniqueId { get; }

    /// <summary>The element's name: for an instance, the name of its type unless the model file names it.</summary>
    public string Name { get; internal set; }

    /// <summary>The element's category, or null for elements that have none (levels, materials, views).</summary>
    public Category? Category { get; internal set; }

    /// <summary>Whether the element can still be used: true while its document is open.</summary>
    public bool IsValidObject => Document.IsValidObject;

    /// <summary>The level the element belongs to, or the invalid id.</summary>
    public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;

    /// <summary>Where the element is placed: a point, a curve, or null.</summary>
    public Location? Location { get; internal set; }

    /// <summary>The phase the element was created in, or the invalid id.</summary>
    public ElementId CreatedPhaseId { get; internal set; } = ElementId.InvalidElementId;

    /// <summary>The design option the element belongs to, or null for the main model.</summary>
    public DesignOption? DesignOption { get; internal set; }

    /// <summary>The workset the element is on.</summary>
    public WorksetId WorksetId { get; internal set; } = new(0);

    /// <summary>Every parameter of the element: its own, then those project bindings give its category.</summary>
    public ParameterSet Parameters => new(AllParameters());

    /// <summary>The id of the element's type, or the invalid id.</summary>
    internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;

    /// <summary>The id of the element's type, or the invalid id when it has none.</summary>
    public ElementId GetTypeId() => TypeId;

    /// <summary>The materials of the element (paint is never modelled here, so the flag changes nothing).</summary>
    public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) => new List<ElementId>(_materialIds);

    /// <summary>Whether the view hides this element itself.</summary>
    public bool IsHidden(View view) => view is not null && view.HidesElement(Id);

    /// <summary>The first parameter whose name is <paramref name="name"/> (matched exactly), or null.</summary>
    public Parameter? LookupParameter(string name) =>
        AllParameters().FirstOrDefault(parameter => string.Equals(parameter.Definition.Name, name, StringComparison.Ordinal));

    /// <summary>The built-in parameter, or null when the element has none of that kind.</summary>
    public Parameter? get_Parameter(BuiltInParameter parameterId) =>
        _parameters.FirstOrDefault(parameter => parameter.BuiltIn == parameterId && parameterId != BuiltInParameter.INVALID);

    /// <summary>The box that holds the element, in model coordinates; null when it has no geometry. The view changes nothing here.</summary>
    public BoundingBoxXYZ? get_BoundingBox(View? view)
    {
        if (_boxes.Count == 0)
        {
            return null;
        }
        var min = _boxes[0].Min;
        var max = _boxes[0].Max;
        foreach (var box in _boxes)
        {
            min = new XYZ(Math.Min(min.X, box.Min.X), Math.Min(min.Y, box.Min.Y), Math.Min(min.Z, box.Min.Z));
            max = new XYZ(Math.Max(max.X, box.Max.X), Math.Max(max.Y, box.Max.Y), Math.Max(max.Z, box.Max.Z));
        }
        return Placements.Box(min, max);
    }

    /// <summary>The element's geometry: one solid made of its boxes, or null when it has none.</summary>
    public GeometryElement? get_Geometry(Options options)
    {
        if (_boxes.Count == 0)
        {
            return null;
        }
        var solid = new Solid(_boxes.Select(box => Placements.Box(box.Min, box.Max)));
        return new GeometryElement(new GeometryObject[] { solid });
    }

    /// <summary>The entity of <paramref name="schema"/> set on the element, or an invalid entity when none is.</summary>
    public Entity GetEntity(Schema schema)
    {
        if (schema is null)
        {
            throw new ArgumentNullException(nameof(schema));
        }
        return _entities.TryGetValue(schema.GUID, out var entity) ? entity.Copy() : new Entity();
    }

    /// <summary>Sets the entity on the element, replacing any of the same schema; needs an open transaction.</summary>
    public void SetEntity(Entity entity)
    {
        if (entity is null)
        {
            throw new ArgumentNullException(nameof(entity));
        }
        if (!entity.IsValid())
        {
            throw new Autodesk.Revit.Exceptions.ArgumentException("The entity is not valid.");
        }
        var key = entity.Schema!.GUID;
        var had = _entities.TryGetValue(key, out var previous);
        Document.RecordChange(() =>
        {
            if (had)
            {
                _entities[key] = previous!;
            }
            else
            {
                _entities.Remove(key);
            }
        });
        _entities[key] = entity.Copy();
    }

    /// <summary>Gives the element a parameter (used while the model file is read).</summary>
    internal Parameter AddParameter(Definition definition, StorageType storageType, bool isReadOnly, BuiltInParameter builtIn = BuiltInParameter.INVALID)
    {
        var parameter = new Parameter(this, definition, storageType, isReadOnly, builtIn);
        _parameters.Add(parameter);
        return parameter;
    }

    /// <summary>Adds a box the element occupies, in model coordinates (feet).</summary>
    internal void AddBox(XYZ min, XYZ max) => _boxes.Add(Placements.Box(min, max));

    /// <summary>Adds a material of the element, once.</summary>
    internal void AddMaterial(ElementId materialId)
    {
        if (materialId != ElementId.InvalidElementId && !_materialIds.Contains(materialId))
        {
            _materialIds.Add(materialId);
        }
    }

    private List<Parameter> AllParameters()
    {
        var all = new List<Parameter>(_parameters);
        if (this is ElementType || Category is null)
        {
            return all;
        }
        foreach (var (definition, binding) in Document.ParameterBindings.Entries)
        {
            if (binding is not InstanceBinding instanceBinding || !instanceBinding.Categories.Contains(Category))
            {
                continue;
            }
            if (!_boundParameters.TryGetValue(definition, out var parameter))
            {
                parameter = new Parameter(this, definition, Parameter.StorageOf(definition.GetDataType()), false, BuiltInParameter.INVALID);
                _boundParameters[definition] = parameter;
            }
            all.Add(parameter);
        }
        return all;
    }
}
