// A plain stand-in for Revit's API (Autodesk.Revit.DB.CompoundStructure): only the members the add-in calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>The layers of a host type, from its exterior (first) to its interior (last), with where its core lies.</summary>
public class CompoundStructure
{
    private readonly List<CompoundStructureLayer> _layers;
    private readonly int _firstCore;
    private readonly int _lastCore;

    internal CompoundStructure(List<CompoundStructureLayer> layers, int firstCore, int lastCore, int structuralMaterialIndex)
    {
        _layers = layers;
        _firstCore = firstCore;
        _lastCore = lastCore;
        StructuralMaterialIndex = structuralMaterialIndex;
    }

    /// <summary>The index of the layer whose material is the structural material, or -1.</summary>
    public int StructuralMaterialIndex { get; }

    /// <summary>The layers, in order.</summary>
    public IList<CompoundStructureLayer> GetLayers() => new List<CompoundStructureLayer>(_layers);

    /// <summary>The index of the first layer of the core.</summary>
    public int GetFirstCoreLayerIndex() => _firstCore;

    /// <summary>The index of the last layer of the core.</summary>
    public int GetLastCoreLayerIndex() => _lastCore;

    /// <summary>The sum of the layers' widths, in feet.</summary>
    internal double Width
    {
        get
        {
            var width = 0d;
            foreach (var layer in _layers)
            {
                width += layer.Width;
            }
            return width;
        }
    }
}
