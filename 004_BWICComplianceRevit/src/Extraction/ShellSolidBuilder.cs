using Autodesk.Revit.DB;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// Seals the triangulated shell that <see cref="RevitGeometryExtractor"/> uses to approximate elements
/// the ordinary geometry API cannot reduce to solids. The faces Revit drew are triangulated and handed
/// to Revit's own tessellated-shape builder as one connected face set, and the largest solid it gives
/// back is what the rest of the export measures. Returns <c>null</c> with a readable refusal if no
/// face triangulates, the result is not closed, or no body yields any volume - the extractor then
/// leaves the element on the ordinary refused route.
/// </summary>
internal static class ShellSolidBuilder
{
    // The smallest volume worth trusting as a solid: one cubic centimetre, comfortably larger than
    // floating-point noise and far smaller than anything building-scale. A build result with only
    // slivers below this is refused.
    private const double SmallestBelievableCubicFeet = 3.5314666721488586e-05; // one cubic centimetre

    /// <summary>
    /// The one closed <see cref="Solid"/> the shells form, or <c>null</c> with a
    /// <paramref name="refusal"/> saying why - an open mesh is not a body and is never passed off as
    /// one. The builder refuses a degenerate triangle or coincident vertex by exception, which this
    /// catches and reports as the refusal.
    /// </summary>
    public static Solid? Close(
        IReadOnlyList<Solid>? shells, IAppLogger? logger, out string? refusal)
    {
        refusal = null;
        if (shells is null || shells.Count == 0)
        {
            refusal = "Revit drew no faces for it at all, so there was no surface to close";
            return null;
        }

        try
        {
            var builder = new TessellatedShapeBuilder
            {
                Target = TessellatedShapeBuilderTarget.Solid,
                Fallback = TessellatedShapeBuilderFallback.Abort
            };

            // One connected face set holds every shell's triangles, so faces from separate shells
            // can be joined into a single closed body.
            builder.OpenConnectedFaceSet(true);
            var added = AddTriangles(shells, builder);
            if (added == 0)
            {
                // The open face set is cancelled before returning so the builder is not left with
                // an unfinished set.
                builder.CancelConnectedFaceSet();
                refusal = "its faces would not triangulate, so there was no surface to close";
                return null;
            }

            builder.CloseConnectedFaceSet();
            builder.Build();
            var result = builder.GetBuildResult();

            // With the abort fallback, a surface that cannot close comes back with no usable
            // objects; that case is reported as a gap.
            if (result is null || !result.AreObjectsAvailable)
            {
                refusal = "the surface Revit drew for it is not closed - there is a gap in it, so no body could be sealed from it";
                return null;
            }

            var closed = Largest(result.GetGeometricalObjects());
            if (closed is null)
            {
                refusal = "closing its surface produced no body with any volume";
                return null;
            }

            return closed;
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException failure)
        {
            refusal = $"Revit refused to close its surface: {failure.Message}";
            return null;
        }
        catch (InvalidOperationException failure)
        {
            refusal = $"Revit refused to close its surface: {failure.Message}";
            return null;
        }
        catch (ArgumentException failure)
        {
            refusal = $"Revit refused to close its surface: {failure.Message}";
            return null;
        }
    }

    static int AddTriangles(IReadOnlyList<Solid> shells, TessellatedShapeBuilder builder)
    {
        var added = 0;
        foreach (var shell in shells)
        {
            if (shell?.Faces is null)
            {
                continue;
            }

            foreach (Face face in shell.Faces)
            {
                // Faces that cannot be triangulated are skipped; only when nothing at all is added
                // does the caller refuse.
                var mesh = face?.Triangulate();
                if (mesh is null)
                {
                    continue;
                }

                for (var i = 0; i < mesh.NumTriangles; i++)
                {
                    var triangle = mesh.get_Triangle(i);
                    if (triangle is null)
                    {
                        continue;
                    }

                    var first = triangle.get_Vertex(0);
                    var second = triangle.get_Vertex(1);
                    var third = triangle.get_Vertex(2);

                    // A sliver with no direction at all asks the builder for a zero-length edge, which its
                    // documented contract refuses outright rather than ignoring.
                    if (first is null || second is null || third is null || Degenerate(first, second, third))
                    {
                        continue;
                    }

                    builder.AddFace(new TessellatedFace(
                        new List<XYZ> { first, second, third }, ElementId.InvalidElementId));
                    added++;
                }
            }
        }

        return added;
    }

    static bool Degenerate(XYZ first, XYZ second, XYZ third)
    {
        var edge = second.Subtract(first);
        var other = third.Subtract(first);
        // The cross product's length is twice the triangle's area, so anything under this
        // threshold, in square feet, is treated as a sliver and dropped.
        return edge.CrossProduct(other).GetLength() < 1.52587890625e-05; // twice the triangle's area, in square feet
    }

    /// <summary>
    /// The solid with the largest volume among what the build result gave back. Null when it gave
    /// nothing worth measuring - no solid at all, or only slivers no larger than
    /// <see cref="SmallestBelievableCubicFeet"/>.
    /// </summary>
    static Solid? Largest(IList<GeometryObject>? objects)
    {
        if (objects is null)
        {
            return null;
        }

        Solid? best = null;
        // Starting at the threshold means a solid has to be strictly larger than one cubic
        // centimetre before it can be chosen.
        var bestVolume = SmallestBelievableCubicFeet;
        foreach (var geometry in objects)
        {
            if (geometry is Solid candidate && candidate.Volume > bestVolume)
            {
                bestVolume = candidate.Volume;
                best = candidate;
            }
        }

        return best;
    }
}
