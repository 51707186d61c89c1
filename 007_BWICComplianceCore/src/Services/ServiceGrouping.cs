using System.Collections.Generic;
using BWICCompliance.Core.Model.Modelling;

namespace BWICCompliance.Core.Services;

/// <summary>
/// Decides how the penetrations of one wall-type run group into services.
/// </summary>
/// <remarks>
/// <para>
/// The grouping reports model fact and never asserts that a system was
/// tested for the services it groups.
/// </para>
/// <para>
/// The service identity used throughout is
/// <see cref="PenetratingService.RunId"/>: penetrations sharing a run id are
/// one service.
/// </para>
/// </remarks>
public static class ServiceGrouping
{
    /// <summary>
    /// Counts services among <paramref name="penetrations"/>: every
    /// penetration sharing a run id collapses to one. Penetrations the
    /// engine could not resolve to a service are each counted alone.
    /// </summary>
    /// <param name="penetrations">The penetrations; null counts nothing.
    /// </param>
    public static int Count(IEnumerable<Penetration> penetrations)
    {
        // Every non-null penetration counts.
        return Count(penetrations, _ => true);
    }

    /// <summary>
    /// Counts the services among the penetrations for which
    /// <paramref name="counts"/> holds: every one of them sharing a run id
    /// collapses to one, and a penetration the engine could not resolve to
    /// a service is counted alone.
    /// </summary>
    /// <param name="penetrations">The penetrations; null counts nothing.
    /// </param>
    /// <param name="counts">Which penetrations count.</param>
    public static int Count(
        IEnumerable<Penetration> penetrations,
        System.Func<Penetration, bool> counts)
    {
        // A null sequence is checked before the predicate, so Count(null, null) returns 0 rather
        // than throwing.
        if (penetrations == null)
        {
            return 0;
        }

        if (counts == null)
        {
            throw new System.ArgumentNullException(nameof(counts));
        }

        // Run ids compare ordinally, so "Duct-1" and "duct-1" count as two services.
        HashSet<string> distinct = new(System.StringComparer.Ordinal);
        // Penetrations with no run id have no identity to merge by, so each adds one here instead
        // of going into the set.
        int unresolved = 0;

        foreach (Penetration penetration in penetrations)
        {
            // A null entry and one the predicate rejects are skipped alike, so neither adds to the
            // count.
            if (penetration == null || !counts(penetration))
            {
                continue;
            }

            string? runId = penetration.Service?.RunId;
            if (string.IsNullOrEmpty(runId))
            {
                unresolved++;
            }
            else
            {
                distinct.Add(runId);
            }
        }

        // Example: run ids A, A, B plus two unresolved give 2 + 2 = 4.
        return unresolved + distinct.Count;
    }

    /// <summary>
    /// The penetrations still to be answered: every penetration except an
    /// unconfirmed one whose run another penetration already confirmed.
    /// </summary>
    /// <remarks>
    /// The list itself is returned when nothing is dropped.
    /// </remarks>
    /// <param name="penetrations">The penetrations; null has nothing to ask
    /// about.</param>
    public static IReadOnlyList<Penetration> Assessable(
        IReadOnlyList<Penetration>? penetrations)
    {
        if (penetrations == null)
        {
            return System.Array.Empty<Penetration>();
        }

        List<Penetration> assessable = new(penetrations.Count);

        foreach (Penetration penetration in penetrations)
        {
            // The whole list is scanned per penetration, so this is quadratic in the number of
            // occupants.
            if (!AlreadyAnsweredByItsRun(penetrations, penetration))
            {
                assessable.Add(penetration);
            }
        }

        // Equal counts mean nothing was dropped, so the caller gets its own list back and can
        // compare by reference.
        return assessable.Count == penetrations.Count
            ? penetrations
            : assessable;
    }

    /// <summary>
    /// True when the occupant is unconfirmed and another occupant of the
    /// same run is confirmed, so this one has nothing to ask.
    /// </summary>
    /// <param name="penetrations">The whole assessment's occupants.</param>
    /// <param name="penetration">The occupant under test.</param>
    public static bool AlreadyAnsweredByItsRun(
        IReadOnlyList<Penetration> penetrations,
        Penetration penetration)
    {
        string? runId = penetration?.Service?.RunId;
        // Without a run id there is no run to have answered it, so an unresolved penetration is
        // always kept.
        if (penetrations == null || penetration == null ||
            string.IsNullOrEmpty(runId))
        {
            return false;
        }

        // A confirmed occupant is the answer itself.
        if (Confirmed(penetration))
        {
            return false;
        }

        foreach (Penetration other in penetrations)
        {
            // ReferenceEquals excludes only this very object; a second instance with the same run
            // id still counts as another occupant.
            if (other != null && !ReferenceEquals(other, penetration) &&
                string.Equals(other.Service?.RunId, runId, System.StringComparison.Ordinal) &&
                Confirmed(other))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when a sweep confirmed the occupant.
    /// </summary>
    /// <param name="penetration">The occupant to test.</param>
    private static bool Confirmed(Penetration penetration)
    {
        return penetration.Outcome == IntersectionOutcome.ConfirmedThrough ||
            penetration.Outcome == IntersectionOutcome.ConfirmedPartial;
    }

    /// <summary>
    /// Names where an occupant sits among the occupants sharing its run id,
    /// when there are more than one. A penetration the engine could not
    /// resolve to a service carries no identity to count by.
    /// </summary>
    /// <param name="penetrations">The occupants to look among.</param>
    /// <param name="penetration">The occupant to name.</param>
    /// <returns>A short token for the report (“part 2 of 2 of one run”), or
    /// null when <paramref name="penetration"/> is not one of several
    /// parts.</returns>
    public static string? PartOfRun(
        IReadOnlyList<Penetration>? penetrations,
        Penetration penetration)
    {
        string? runId = penetration?.Service?.RunId;
        // The penetration need not be in the list; with no matching part it falls through to null.
        if (penetrations == null || string.IsNullOrEmpty(runId))
        {
            return null;
        }

        List<Penetration> parts = new();
        foreach (Penetration part in penetrations)
        {
            if (part?.Service != null &&
                string.Equals(part.Service.RunId, runId, System.StringComparison.Ordinal))
            {
                parts.Add(part);
            }
        }

        // A lone member of its run is not "part" of anything, so no token is given.
        if (parts.Count < 2)
        {
            return null;
        }

        // Part numbers follow the element ids, not the occupants' order.
        parts.Sort(delegate (Penetration first, Penetration second)
        {
            // Sorting by element id keeps part numbers the same however the list is ordered.
            return first.Service.Ref.Id.CompareTo(second.Service.Ref.Id);
        });

        for (int index = 0; index < parts.Count; index++)
        {
            // Matching is by unique id, not by reference, so an equal element from another
            // instance still finds its place.
            if (string.Equals(
                parts[index].Service.Ref.UniqueId,
                penetration.Service.Ref.UniqueId,
                System.StringComparison.Ordinal))
            {
                // Example: three parts, this one with the middle element id, gives "part 2 of 3 of
                // one run".
                return "part " + (index + 1).ToString(Culture) +
                    " of " + parts.Count.ToString(Culture) + " of one run";
            }
        }

        return null;
    }

    /// <summary>
    /// True when two penetrations share one run id, and so one service.
    /// </summary>
    /// <param name="first">One occupant.</param>
    /// <param name="second">Another occupant.</param>
    /// <returns>True for one service, false for two.</returns>
    public static bool SameService(Penetration? first, Penetration? second)
    {
        string? firstId = first?.Service?.RunId;
        string? secondId = second?.Service?.RunId;
        // Two unresolved penetrations are never the same service, even though both lack an id.
        return !string.IsNullOrEmpty(firstId) && !string.IsNullOrEmpty(secondId) &&
            string.Equals(firstId, secondId, System.StringComparison.Ordinal);
    }

    private static readonly System.Globalization.CultureInfo Culture =
        System.Globalization.CultureInfo.InvariantCulture;
}
