// A plain stand-in for Revit's API (Autodesk.Revit.DB.Definition): only the members the add-in calls.
namespace Autodesk.Revit.DB;

/// <summary>What a parameter is: its name and data type.</summary>
public abstract class Definition
{
    private readonly ForgeTypeId _dataType;

    internal Definition(string name, ForgeTypeId dataType)
    {
        Name = name;
        _dataType = dataType;
    }

    /// <summary>The parameter's name.</summary>
    public string Name { get; }

    /// <summary>The parameter's data type (a <see cref="SpecTypeId"/>).</summary>
    public ForgeTypeId GetDataType() => _dataType;
}
