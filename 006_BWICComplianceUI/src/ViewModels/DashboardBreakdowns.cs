using System;
using System.Collections.Generic;
using System.Linq;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Services;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// The dashboard's breakdowns of a run: openings by level, by kind of service and by fire rating,
/// and the reasons that most often stop an opening. Counts only; nothing is assessed again.
/// </summary>
public static class DashboardBreakdowns
{
    /// <summary>What a level, service or rating that was not stated is listed as.</summary>
    public const string NotStated = "Not stated";

    /// <summary>Openings by the level they are on.</summary>
    public static IReadOnlyList<DashboardBreakdownRow> ByLevel(IReadOnlyList<AssessedOpening> assessed)
        => Group(assessed, opening => new[] { Text(opening.Configuration.Opening.LevelName) });

    /// <summary>
    /// Openings by the kinds of service through them. An opening with a pipe and a duct counts under
    /// both; an empty opening counts under "No service".
    /// </summary>
    public static IReadOnlyList<DashboardBreakdownRow> ByService(IReadOnlyList<AssessedOpening> assessed)
        => Group(assessed, opening =>
        {
            IReadOnlyList<string> services = ServicesOf(opening);
            return services.Count == 0 ? new[] { "No service" } : services;
        });

    /// <summary>Openings by the fire rating of their host.</summary>
    public static IReadOnlyList<DashboardBreakdownRow> ByFireRating(IReadOnlyList<AssessedOpening> assessed)
        => Group(assessed, opening => new[] { FireRatingOf(opening) });

    /// <summary>
    /// The reasons that most often stop an opening, most frequent first. Each opening that does not
    /// match counts once under each check that blocked it; an opening no check decided counts under
    /// the run's own reason.
    /// </summary>
    public static IReadOnlyList<DashboardReasonRow> BlockingReasons(IReadOnlyList<AssessedOpening> assessed, int most)
    {
        var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (AssessedOpening opening in assessed ?? Array.Empty<AssessedOpening>())
        {
            if (opening is null || opening.Result.Status == ComplianceStatus.Compliant)
            {
                continue;
            }

            var reasons = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (CheckOutcome check in opening.Result.Checks)
            {
                if (check is not null && check.Blocks)
                {
                    reasons.Add(string.IsNullOrWhiteSpace(check.Label) ? check.CriterionId : check.Label!.Trim());
                }
            }
            if (reasons.Count == 0 && !string.IsNullOrWhiteSpace(opening.Result.Reason))
            {
                reasons.Add(opening.Result.Reason.Trim());
            }

            foreach (string reason in reasons)
            {
                counts.TryGetValue(reason, out int count);
                counts[reason] = count + 1;
            }
        }

        return counts
            .OrderByDescending(pair => pair.Value)
            .ThenBy(pair => pair.Key, StringComparer.CurrentCultureIgnoreCase)
            .Take(Math.Max(0, most))
            .Select(pair => new DashboardReasonRow(pair.Key, pair.Value))
            .ToList();
    }

    /// <summary>The kinds of service through an opening, each once, in words.</summary>
    public static IReadOnlyList<string> ServicesOf(AssessedOpening opening)
    {
        var kinds = new List<string>();
        foreach (Penetration penetration in opening.Configuration.OccupyingPenetrations)
        {
            ServiceType type = penetration.Service.Type;
            string words = type == ServiceType.Unknown ? "Unidentified service" : LibraryRowProjector.Words(type);
            if (!kinds.Contains(words, StringComparer.OrdinalIgnoreCase))
            {
                kinds.Add(words);
            }
        }
        return kinds;
    }

    /// <summary>The host's fire rating as read, or why there is none to show.</summary>
    public static string FireRatingOf(AssessedOpening opening)
    {
        HostConstruction? host = opening.Configuration.Host;
        if (host is null)
        {
            return "No host found";
        }
        return host.FireRating is null ? NotStated : host.FireRating.ToString();
    }

    private static IReadOnlyList<DashboardBreakdownRow> Group(
        IReadOnlyList<AssessedOpening> assessed, Func<AssessedOpening, IReadOnlyList<string>> keys)
    {
        var totals = new Dictionary<string, (int Total, int Matching)>(StringComparer.OrdinalIgnoreCase);
        var order = new List<string>();
        foreach (AssessedOpening opening in assessed ?? Array.Empty<AssessedOpening>())
        {
            if (opening is null)
            {
                continue;
            }

            bool matching = opening.Result.Status == ComplianceStatus.Compliant;
            foreach (string key in keys(opening))
            {
                if (!totals.TryGetValue(key, out var total))
                {
                    order.Add(key);
                }
                totals[key] = (total.Total + 1, total.Matching + (matching ? 1 : 0));
            }
        }

        return order
            .OrderBy(key => key, StringComparer.CurrentCultureIgnoreCase)
            .Select(key => new DashboardBreakdownRow(key, totals[key].Total, totals[key].Matching))
            .ToList();
    }

    private static string Text(string? value) => string.IsNullOrWhiteSpace(value) ? NotStated : value.Trim();
}
