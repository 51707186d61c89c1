using System.Collections.Generic;
using BWICCompliance.Core.Model.Modelling;

namespace BWICCompliance.Core.Services;

/// <summary>
/// Names what the answer-flow (and the export on its tail) puts in front of
/// a person, for an opening the sweep could not confirm.
/// </summary>
/// <remarks>
/// <para>
/// A service carries its type name, which is what the person recognises;
/// where it has none, the family name and, failing that, the classification
/// itself stand in, with the element id as the identity a person can match
/// against the model.
/// </para>
/// </remarks>
public static class ServiceNaming
{
    /// <summary>
    /// The name one unconfirmed service answers to.
    /// </summary>
    /// <param name="penetration">A penetration added by a sweep: bounding
    /// box only, or probable.</param>
    /// <returns>The name, with the element id.</returns>
    public static string Describe(Penetration? penetration)
    {
        PenetratingService? service = penetration?.Service;
        if (service == null)
        {
            return "an unnamed service";
        }

        // Falls back from type name to family name to the classification, so a name is always
        // produced.
        string name = service.TypeName ?? string.Empty;
        if (string.IsNullOrWhiteSpace(name))
        {
            name = service.FamilyName ?? string.Empty;
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            name = service.Classification.Type.ToString();
        }

        // The invariant culture keeps the id free of group separators, e.g. "Pipe [id 123456]".
        return name + " [id " + service.Ref.Id.ToString(Culture) + "]";
    }

    /// <summary>
    /// The name one unconfirmed penetration gets on the plugin's answer-flow
    /// and in the export on its tail: the service name and id, then what the
    /// geometry test concluded.
    /// </summary>
    /// <param name="penetration">A penetration a sweep found unconfirmed.
    /// </param>
    /// <returns>The answer-flow line, without a trailing point.</returns>
    public static string Unconfirmed(Penetration? penetration)
    {
        string described = Describe(penetration);
        if (penetration == null)
        {
            return described;
        }

        // The sweep's own diagnostic wins; the stock wording is used only when it is blank.
        string diagnostic = penetration.Diagnostic;
        if (string.IsNullOrWhiteSpace(diagnostic))
        {
            diagnostic = penetration.Outcome == IntersectionOutcome.BoundingBoxOnly
                ? "its bounding box overlaps the opening but the solid test could not be run, so it is probably there and unproven"
                : "the geometry test did not settle whether it is in the opening";
        }

        // The trailing point is trimmed so the caller can punctuate the line itself.
        return described + " (" + diagnostic.TrimEnd('.') + ")";
    }

    /// <summary>
    /// The names of every penetration a sweep left unconfirmed, for one
    /// wall type's slice of the answer-flow.
    /// </summary>
    /// <param name="penetrations">Every occupant of one wall type.</param>
    /// <returns>One line per unconfirmed penetration, in roster order.
    /// </returns>
    public static IReadOnlyList<string> Unconfirmed(
        IReadOnlyList<Penetration>? penetrations)
    {
        List<string> names = new();

        if (penetrations == null)
        {
            return names;
        }

        foreach (Penetration penetration in penetrations)
        {
            // Only occupants of the opening are named; others belong to no answer-flow.
            if (penetration == null || !penetration.OccupiesOpening)
            {
                continue;
            }

            // Same test as ServiceGrouping's private Confirmed; the two must agree or a confirmed
            // occupant would be asked about.
            bool confirmed =
                penetration.Outcome == IntersectionOutcome.ConfirmedThrough ||
                penetration.Outcome == IntersectionOutcome.ConfirmedPartial;

            // An occupant whose run another occupant already confirmed has
            // nothing left to ask.
            if (confirmed ||
                ServiceGrouping.AlreadyAnsweredByItsRun(penetrations, penetration))
            {
                continue;
            }

            names.Add(Unconfirmed(penetration));
        }

        return names;
    }

    private static readonly System.Globalization.CultureInfo Culture =
        System.Globalization.CultureInfo.InvariantCulture;
}
