// A plain stand-in for Revit's API (Autodesk.Revit.DB.ParameterSet): only the members the add-in calls.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>The parameters of an element, enumerated as objects.</summary>
public class ParameterSet : IEnumerable
{
    private readonly List<Parameter> _parameters;

    internal ParameterSet(List<Parameter> parameters)
    {
        _parameters = parameters;
    }

    public IEnumerator GetEnumerator() => _parameters.GetEnumerator();
}
