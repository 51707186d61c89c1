/*
 * Groups fabrication parts into runs by breadth-first walks across their connected connectors,
 * then assigns inline family instances to a neighbouring run. Neighbours and Across supply the
 * edges of the walk and keep only ids found among the fabrication parts in the input. Identify
 * maps each member's id to a name built from the source key and the smallest member id. Attach
 * then uses SmallestSeedItJoins to put each fitting or accessory that is not a run onto the
 * lowest-id run element it touches. Identify and Attach write into the same dictionary, and Attach
 * needs the finished run names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Revit.Versioning;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// Establishes which fabrication parts are the pieces of one continuous service.
/// A fabricated duct is modelled as a run of FabricationPart elements, and each of
/// those items is queued separately, so the parts are grouped by walking across
/// their connected connectors.
/// </summary>
internal static class FabricationRuns
{
    /// <summary>
    /// Returns element id to run name. Input elements that are neither grouped nor attached get no
    /// entry. Example: parts 12, 7 and 30 joined in a chain all map to the source key followed by
    /// "|run|7".
    /// </summary>
    public static IReadOnlyDictionary<long, string> Identify(
        IReadOnlyList<Element> elements,
        ModelSourceRegistry.Entry entry,
        IRevitVersionAdapter adapter,
        IAppLogger logger)
    {
        var runs = new Dictionary<long, string>();
        // Null or empty input returns an empty map, and Attach is not called.
        if (elements == null || elements.Count == 0)
        {
            return runs;
        }

        var parts = new Dictionary<long, FabricationPart>();
        foreach (var element in elements)
        {
            if (element is FabricationPart part)
            {
                // Keys use the adapter's id value, so the ids that Across reports can be looked up
                // here. A repeated element overwrites its earlier entry.
                parts[adapter.GetElementIdValue(element.Id)] = part;
            }
        }

        // Run names from different model sources differ whenever their source keys differ.
        var prefix = entry.Source.Key + "|run|";

        if (parts.Count == 0)
        {
            // Even with no fabrication parts, fittings can still attach to pipes, ducts, trays or
            // conduits.
            Attach(elements, runs, prefix, adapter, logger, entry);
            return runs;
        }

        var queue = new Queue<long>();
        var members = new List<long>();
        foreach (var seed in parts)
        {
            // A part already reached by an earlier walk belongs to that run, so each part is
            // walked once.
            if (runs.ContainsKey(seed.Key))
            {
                continue;
            }

            members.Clear();
            queue.Clear();
            queue.Enqueue(seed.Key);
            // The empty string marks the part as visited before its neighbours are read, so cycles
            // and repeated references do not enqueue it twice. The real name replaces it after the
            // walk.
            runs[seed.Key] = string.Empty;

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                members.Add(current);
                // Neighbours yields only ids present in parts, so the parts[current] lookup on a
                // dequeued id always succeeds.
                foreach (var next in Neighbours(parts[current], parts, adapter))
                {
                    if (!runs.ContainsKey(next))
                    {
                        runs[next] = string.Empty;
                        queue.Enqueue(next);
                    }
                }
            }

            // The smallest id names the run, so the name does not depend on where the walk began.
            var representative = members[0];
            for (int index = 1; index < members.Count; index++)
            {
                representative = Math.Min(representative, members[index]);
            }

            var run = prefix + representative.ToString(CultureInfo.InvariantCulture);
            foreach (var member in members)
            {
                // Every member's placeholder is replaced, so no empty name is left behind for
                // Attach.
                runs[member] = run;
            }
        }

        // At this point runs holds only fabrication parts, so the number of distinct names equals
        // the number of runs. Example: 5 parts forming 2 runs give folded = 2.
        var distinct = new HashSet<string>(StringComparer.Ordinal);
        var folded = 0;
        foreach (var value in runs.Values)
        {
            if (distinct.Add(value))
            {
                folded++;
            }
        }

        // Logged only when at least one run has more than one part.
        if (parts.Count > folded)
        {
            logger.Info(string.Format(CultureInfo.InvariantCulture,
                "{0} fabrication part(s) in {1} belong to {2} run(s). Parts of one run count as one service: fabrication models a duct as the pieces it is made from, and an opening carrying one duct must not read as carrying three.",
                parts.Count, entry.Source.DisplayName, folded));
        }

        Attach(elements, runs, prefix, adapter, logger, entry);
        return runs;
    }

    /// <summary>
    /// Hangs inline fittings and accessories that are not runs themselves on the run
    /// they interrupt, choosing the connected run with the smallest id.
    /// </summary>
    private static void Attach(
        IReadOnlyList<Element> elements,
        Dictionary<long, string> runs,
        string prefix,
        IRevitVersionAdapter adapter,
        IAppLogger logger,
        ModelSourceRegistry.Entry entry)
    {
        // Every non-null input element is indexed, so a neighbour can be recognised as a run
        // element only if it is in this list.
        var collected = new Dictionary<long, Element>();
        foreach (var element in elements)
        {
            if (element != null)
            {
                collected[adapter.GetElementIdValue(element.Id)] = element;
            }
        }

        var attached = 0;
        foreach (var element in elements)
        {
            // Only family instances that are not run elements themselves are candidates for
            // attaching.
            if (!(element is FamilyInstance instance) || IsASeed(element))
            {
                continue;
            }

            var id = adapter.GetElementIdValue(element.Id);
            if (runs.ContainsKey(id))
            {
                continue;
            }

            var seed = SmallestSeedItJoins(instance, collected, adapter, id);
            if (!seed.HasValue)
            {
                continue;
            }

            // When a pipe, duct, tray or conduit seed has no name yet, the name is built from its
            // own id and recorded for it. Later fittings on the same seed then share that name.
            // Two ducts joined by a damper stay separate runs, and the damper goes with the
            // smaller id.
            if (!runs.TryGetValue(seed.Value, out var run) || string.IsNullOrEmpty(run))
            {
                run = prefix + seed.Value.ToString(CultureInfo.InvariantCulture);
                runs[seed.Value] = run;
            }
            runs[id] = run;
            attached++;
        }

        if (attached > 0)
        {
            // One summary line per call, counting the attached instances.
            logger.Info(string.Format(CultureInfo.InvariantCulture,
                "{0} inline accessor(y/ies) or fitting(s) in {1} were folded onto the run they interrupt. A fire damper in a duct is not a second service through the opening: counted separately, one duct and its damper filled 168% of a hole between them and the fill withdrew itself.",
                attached, entry.Source.DisplayName));
        }
    }

    /// <summary>
    /// Looks one connector hop away and returns the smallest id among connected run elements in the
    /// collected set, excluding the instance itself. Returns null when it has no such neighbour or
    /// its connectors cannot be read.
    /// </summary>
    private static long? SmallestSeedItJoins(
        FamilyInstance instance,
        IReadOnlyDictionary<long, Element> collected,
        IRevitVersionAdapter adapter,
        long self)
    {
        ConnectorSet connectors;
        try
        {
            // A missing MEPModel or ConnectorManager yields null connectors, and so no seed.
            connectors = instance.MEPModel?.ConnectorManager?.Connectors;
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            return null;
        }

        if (connectors == null)
        {
            return null;
        }

        long? found = null;
        foreach (var item in connectors)
        {
            if (!(item is Connector connector))
            {
                continue;
            }

            try
            {
                if (!connector.IsConnected || connector.AllRefs == null)
                {
                    continue;
                }

                foreach (var reference in connector.AllRefs)
                {
                    if (!(reference is Connector neighbour) || neighbour.Owner == null)
                    {
                        continue;
                    }

                    var owner = adapter.GetElementIdValue(neighbour.Owner.Id);
                    if (owner == self)
                    {
                        continue;
                    }

                    // Example: an accessory connected to duct 501 and pipe 320 returns 320.
                    if (collected.TryGetValue(owner, out var element) && IsASeed(element) && (found == null || owner < found.Value))
                    {
                        found = owner;
                    }
                }
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException)
            {
                // A connector the API will not open neighbours for joins nothing.
            }
        }

        return found;
    }

    /// <summary>
    /// Element kinds that can stand as a run. Fittings and accessories are not seeds and can only
    /// attach to one.
    /// </summary>
    private static bool IsASeed(Element element) =>
        element is FabricationPart || element is Autodesk.Revit.DB.Plumbing.Pipe || element is Autodesk.Revit.DB.Plumbing.FlexPipe ||
        element is Duct || element is FlexDuct || element is CableTray || element is Conduit;

    /// <summary>
    /// The fabrication parts reachable from this part through its connected connectors.
    /// </summary>
    private static IEnumerable<long> Neighbours(
        FabricationPart part,
        IReadOnlyDictionary<long, FabricationPart> parts,
        IRevitVersionAdapter adapter)
    {
        ConnectorSet connectors;
        try
        {
            // Reads the part's own ConnectorManager. An exception here ends the sequence with no
            // neighbours.
            connectors = part.ConnectorManager?.Connectors;
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            yield break;
        }

        if (connectors == null)
        {
            yield break;
        }

        foreach (var item in connectors)
        {
            if (!(item is Connector connector))
            {
                continue;
            }

            // C# forbids yield return inside a try block that has a catch, so Across collects its
            // results in a list under the try and they are yielded here.
            foreach (var next in Across(connector, parts, adapter))
            {
                yield return next;
            }
        }
    }

    /// <summary>
    /// May report the part itself or the same id more than once; Identify's visited check ignores
    /// repeats. Only owners present in parts are returned.
    /// </summary>
    private static List<long> Across(
        Connector connector,
        IReadOnlyDictionary<long, FabricationPart> parts,
        IRevitVersionAdapter adapter)
    {
        var found = new List<long>();
        try
        {
            if (!connector.IsConnected)
            {
                return found;
            }

            var references = connector.AllRefs;
            if (references == null)
            {
                return found;
            }

            foreach (var item in references)
            {
                if (!(item is Connector reference))
                {
                    continue;
                }

                var owner = reference.Owner;
                if (owner == null)
                {
                    continue;
                }

                var id = adapter.GetElementIdValue(owner.Id);
                if (parts.ContainsKey(id))
                {
                    found.Add(id);
                }
            }
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            // A connector that the API will not open joins nothing.
        }

        return found;
    }
}
