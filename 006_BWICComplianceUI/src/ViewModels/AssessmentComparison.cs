using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BWICCompliance.Core.Model.Assessment;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// What changed between two recorded assessments of a project: the openings whose result changed,
/// those assessed in a different configuration, those in only one record, and whether the ruleset
/// or the library moved in between.
/// </summary>
/// <remarks>
/// Openings are paired by their id. Only what the records hold is compared: a value one of them did
/// not record is reported as not recorded, never as a change.
/// </remarks>
public sealed class AssessmentComparison
{
    /// <summary>What an opening missing from a record is shown as.</summary>
    public const string NotInRecord = "Not in this record";

    private AssessmentComparison(
        RecordedAssessment earlier, RecordedAssessment later, IReadOnlyList<OpeningChange> changes,
        int unchanged, bool? rulesetMoved, bool? libraryMoved)
    {
        Earlier = earlier;
        Later = later;
        Changes = changes;
        Unchanged = unchanged;
        RulesetMoved = rulesetMoved;
        LibraryMoved = libraryMoved;
    }

    /// <summary>The earlier record.</summary>
    public RecordedAssessment Earlier { get; }

    /// <summary>The later record.</summary>
    public RecordedAssessment Later { get; }

    /// <summary>Every opening that differs, in the later record's order, then those only in the earlier.</summary>
    public IReadOnlyList<OpeningChange> Changes { get; }

    /// <summary>How many openings are in both with the same result and configuration.</summary>
    public int Unchanged { get; }

    /// <summary>True when the ruleset moved, false when it did not, null when either record did not say.</summary>
    public bool? RulesetMoved { get; }

    /// <summary>True when the library moved, false when it did not, null when either record did not say.</summary>
    public bool? LibraryMoved { get; }

    /// <summary>How many openings changed result, including those in only one record.</summary>
    public int ResultsChanged => Count(change => change.ResultChanged);

    /// <summary>How many openings were assessed in a different configuration.</summary>
    public int ConfigurationsChanged => Count(change => change.ConfigurationChanged);

    /// <summary>Compares two records; the older of the two, by when it was recorded, is the earlier.</summary>
    public static AssessmentComparison Compare(RecordedAssessment first, RecordedAssessment second)
    {
        ArgumentNullException.ThrowIfNull(first);
        ArgumentNullException.ThrowIfNull(second);

        RecordedAssessment earlier = first.RecordedUtc <= second.RecordedUtc ? first : second;
        RecordedAssessment later = ReferenceEquals(earlier, first) ? second : first;

        var before = new Dictionary<string, RecordedOpening>(StringComparer.Ordinal);
        foreach (RecordedOpening opening in earlier.Openings)
        {
            before[KeyOf(opening)] = opening;
        }

        var changes = new List<OpeningChange>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        int unchanged = 0;
        foreach (RecordedOpening now in later.Openings)
        {
            string key = KeyOf(now);
            seen.Add(key);
            if (!before.TryGetValue(key, out RecordedOpening? then))
            {
                changes.Add(new OpeningChange(key, now.Level ?? string.Empty, NotInRecord, StatusOf(now), true, false));
                continue;
            }

            bool result = !string.Equals(then.Status, now.Status, StringComparison.OrdinalIgnoreCase);
            // A configuration one record did not hold is not a change.
            bool configuration = then.ModelConfiguration is not null && now.ModelConfiguration is not null
                && !string.Equals(then.ModelConfiguration, now.ModelConfiguration, StringComparison.Ordinal);
            if (result || configuration)
            {
                changes.Add(new OpeningChange(key, now.Level ?? then.Level ?? string.Empty, StatusOf(then), StatusOf(now), result, configuration));
            }
            else
            {
                unchanged++;
            }
        }

        foreach (RecordedOpening then in earlier.Openings)
        {
            if (!seen.Contains(KeyOf(then)))
            {
                changes.Add(new OpeningChange(KeyOf(then), then.Level ?? string.Empty, StatusOf(then), NotInRecord, true, false));
            }
        }

        bool? ruleset = Moved(earlier.RulesetHash, later.RulesetHash) ?? Moved(earlier.Ruleset, later.Ruleset);
        bool? library = Moved(earlier.LibraryHash, later.LibraryHash);
        return new AssessmentComparison(earlier, later, changes, unchanged, ruleset, library);
    }

    /// <summary>The comparison in a few lines.</summary>
    public string Describe()
    {
        var text = new StringBuilder();
        text.Append("From ").Append(When(Earlier)).Append(" to ").Append(When(Later)).AppendLine(":");
        text.Append(Line(ResultsChanged, "opening changed result", "openings changed result")).AppendLine();
        text.Append(Line(ConfigurationsChanged, "opening was assessed in a different configuration",
            "openings were assessed in a different configuration")).AppendLine();
        text.Append(Line(Unchanged, "opening is unchanged", "openings are unchanged")).AppendLine();
        text.Append(Moved("ruleset", RulesetMoved, Earlier.Ruleset, Later.Ruleset)).AppendLine();
        text.Append(Moved("library", LibraryMoved, Earlier.LibrarySystems, Later.LibrarySystems));
        return text.ToString();
    }

    private int Count(Func<OpeningChange, bool> test)
    {
        int count = 0;
        foreach (OpeningChange change in Changes)
        {
            if (test(change))
            {
                count++;
            }
        }
        return count;
    }

    private static string KeyOf(RecordedOpening opening)
        => opening.OpeningId.Length > 0 ? opening.OpeningId : opening.UniqueId ?? opening.ElementId ?? string.Empty;

    private static string StatusOf(RecordedOpening opening)
        => opening.StatusText.Length > 0 ? opening.StatusText : opening.Status;

    private static bool? Moved(string? then, string? now)
        => string.IsNullOrWhiteSpace(then) || string.IsNullOrWhiteSpace(now)
            ? null
            : !string.Equals(then.Trim(), now.Trim(), StringComparison.OrdinalIgnoreCase);

    private static string Moved(string what, bool? moved, string? then, string? now) => moved switch
    {
        true => "The " + what + " moved" + (then is not null && now is not null && then != now ? " (" + then + " → " + now + ")." : "."),
        false => "The " + what + " did not move.",
        _ => "Whether the " + what + " moved is not known: a record does not say which it used.",
    };

    private static string Line(int count, string one, string many)
        => count.ToString(CultureInfo.CurrentCulture) + " " + (count == 1 ? one : many) + ".";

    private static string When(RecordedAssessment record)
        => record.RecordedUtc == DateTimeOffset.MinValue
            ? "'" + record.AssessmentId + "'"
            : record.RecordedUtc.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);
}
