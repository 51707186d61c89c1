// A plain stand-in for Revit's API (Autodesk.Revit.DB.ModelPath): only the members the add-in calls.
using System;

namespace Autodesk.Revit.DB;

/// <summary>Where a model is kept; for a cloud model, its identity there.</summary>
public class ModelPath
{
    private readonly Guid _modelGuid;

    internal ModelPath(Guid modelGuid)
    {
        _modelGuid = modelGuid;
    }

    /// <summary>The model's identity in the cloud.</summary>
    public Guid GetModelGUID() => _modelGuid;
}
