// A plain stand-in for Revit's API (Autodesk.Revit.DB.CurveLoop): only the members the add-in calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>A chain of curves, each starting where the one before it ends.</summary>
public class CurveLoop : IEnumerable<Curve>
{
    private readonly List<Curve> _curves;

    private CurveLoop(List<Curve> curves)
    {
        _curves = curves;
    }

    /// <summary>The loop made of <paramref name="curves"/>, which must join end to start.</summary>
    public static CurveLoop Create(IList<Curve> curves)
    {
        if (curves is null || curves.Count == 0)
        {
            throw new ArgumentException("A curve loop needs at least one curve.", nameof(curves));
        }
        for (var i = 1; i < curves.Count; i++)
        {
            if (!curves[i - 1].GetEndPoint(1).IsAlmostEqualTo(curves[i].GetEndPoint(0), 1e-6))
            {
                throw new ArgumentException("The curves of a loop must join end to start.", nameof(curves));
            }
        }
        return new CurveLoop(new List<Curve>(curves));
    }

    public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
