// A plain stand-in for Revit's API (Autodesk.Revit.DB.Document): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>
/// A project document, read from a plain JSON model file (<see cref="Open"/>; the format is described in
/// ModelFileReader.cs). Its elements, their parameters, the project's parameter bindings and the entities
/// set on elements live in memory for the session; changes need an open <see cref="Transaction"/>.
/// </summary>
public class Document
{
    private readonly SortedDictionary<long, Element> _elements = new();
    private readonly Dictionary<string, Element> _byUniqueId = new(StringComparer.Ordinal);
    private readonly Dictionary<BuiltInCategory, Category> _categories = new();
    private readonly WorksetTable _worksets = new();
    private Transaction? _open;

    internal Document(
        Autodesk.Revit.ApplicationServices.Application application,
        string pathName,
        string title,
        bool isLinked,
        Guid creationGuid,
        bool isWorkshared,
        Guid worksharingCentralGuid,
        Guid? cloudModelGuid)
    {
        Application = application;
        PathName = pathName;
        Title = title;
        IsLinked = isLinked;
        CreationGUID = creationGuid;
        IsWorkshared = isWorkshared;
        WorksharingCentralGUID = worksharingCentralGuid;
        CloudModelGuid = cloudModelGuid;
        ParameterBindings = new BindingMap(this);
    }

    /// <summary>
    /// Opens the model file at <paramref name="modelFilePath"/> as a project document of
    /// <paramref name="application"/>, with its loaded links. Each call reads the file afresh: two calls give two
    /// independent documents.
    /// </summary>
    public static Document Open(string modelFilePath, Autodesk.Revit.ApplicationServices.Application application) =>
        ModelFileReader.Read(modelFilePath, application);

    /// <summary>The application the document is open in.</summary>
    public Autodesk.Revit.ApplicationServices.Application Application { get; }

    /// <summary>The document's title: the model file's "title", or its file name without extension.</summary>
    public string Title { get; }

    /// <summary>The full path of the model file.</summary>
    public string PathName { get; }

    /// <summary>The identity the model was created with.</summary>
    public Guid CreationGUID { get; }

    /// <summary>Always false: only project documents are read here.</summary>
    public bool IsFamilyDocument => false;

    /// <summary>Whether the document was loaded as a link of another.</summary>
    public bool IsLinked { get; }

    /// <summary>Whether the model is kept in the cloud (the model file gives a "cloudModelGuid").</summary>
    public bool IsModelInCloud => CloudModelGuid is not null;

    /// <summary>Whether the document is open.</summary>
    public bool IsValidObject => true;

    /// <summary>Whether the document has worksets.</summary>
    public bool IsWorkshared { get; }

    /// <summary>The identity of the central model of a workshared document.</summary>
    public Guid WorksharingCentralGUID { get; }

    /// <summary>The view that is active.</summary>
    public View? ActiveView { get; internal set; }

    /// <summary>The project parameters and what they are bound to.</summary>
    public BindingMap ParameterBindings { get; }

    /// <summary>The project information element.</summary>
    public ProjectInfo ProjectInformation { get; internal set; } = null!;

    internal Guid? CloudModelGuid { get; }

    /// <summary>Every element, in id order.</summary>
    internal IEnumerable<Element> Elements => _elements.Values;

    /// <summary>The element with id <paramref name="id"/>, or null.</summary>
    public Element? GetElement(ElementId id) =>
        id is not null && _elements.TryGetValue(id.Value, out var element) ? element : null;

    /// <summary>The element with unique id <paramref name="uniqueId"/>, or null.</summary>
    public Element? GetElement(string uniqueId) =>
        uniqueId is not null && _byUniqueId.TryGetValue(uniqueId, out var element) ? element : null;

    /// <summary>The document's worksets (empty when it is not workshared).</summary>
    public WorksetTable GetWorksetTable() => _worksets;

    /// <summary>Where the model is kept in the cloud; refused for a model that is not.</summary>
    public ModelPath GetCloudModelPath() =>
        CloudModelGuid is { } guid ? new ModelPath(guid) : throw new Autodesk.Revit.Exceptions.ApplicationException("The document is not a cloud model.");

    /// <summary>Whether <paramref name="other"/> is this same open document.</summary>
    public bool Equals(Document other) => ReferenceEquals(this, other);

    /// <summary>The document's category for <paramref name="builtIn"/>, one object per category.</summary>
    internal Category CategoryOf(BuiltInCategory builtIn)
    {
        if (!_categories.TryGetValue(builtIn, out var category))
        {
            category = new Category(builtIn);
            _categories.Add(builtIn, category);
        }
        return category;
    }

    /// <summary>Adds an element read from the model file; its id and unique id must be new.</summary>
    internal void Add(Element element)
    {
        if (_elements.ContainsKey(element.Id.Value))
        {
            throw new ArgumentException($"Two elements have the id {element.Id}.");
        }
        if (_byUniqueId.ContainsKey(element.UniqueId))
        {
            throw new ArgumentException($"Two elements have the unique id {element.UniqueId}.");
        }
        _elements.Add(element.Id.Value, element);
        _byUniqueId.Add(element.UniqueId, element);
    }

    internal bool HasElement(long id) => _elements.ContainsKey(id);

    /// <summary>Opens <paramref name="transaction"/> on the document; a linked document, or one with a transaction open, refuses.</summary>
    internal void Begin(Transaction transaction)
    {
        if (IsLinked)
        {
            throw new Autodesk.Revit.Exceptions.ApplicationException("A linked document cannot be modified.");
        }
        if (_open is not null)
        {
            throw new Autodesk.Revit.Exceptions.ApplicationException("Another transaction is already open on this document.");
        }
        _open = transaction;
    }

    internal void End(Transaction transaction)
    {
        if (ReferenceEquals(_open, transaction))
        {
            _open = null;
        }
    }

    /// <summary>Records how to undo a change; refused when no transaction is open.</summary>
    internal void RecordChange(Action undo)
    {
        if (_open is null)
        {
            throw new Autodesk.Revit.Exceptions.ApplicationException("The document cannot be modified outside a transaction.");
        }
        _open.Record(undo);
    }
}
