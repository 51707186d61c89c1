using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Database.Serialisation
{
    /// <summary>
    /// Reads back an assessment record that was written to disk as JSON.
    /// </summary>
    /// <remarks>
    /// A value that is missing from the record reads back as null, or as an empty string where
    /// the record cannot do without it. No placeholder is put in its place.
    /// </remarks>
    public sealed class JsonAuditTrailReader : IRecordedAssessmentReader
    {
        public RecordedAssessment Read(string filePath)
        {
            // Blank and whitespace-only paths are refused here so that they never reach
            // File.ReadAllText.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("A file path is required.", nameof(filePath));
            }

            string json;
            // Only I/O and permission failures are wrapped with the file name. Any other exception
            // from File.ReadAllText, such as an invalid path format, passes through unchanged.
            try
            {
                json = File.ReadAllText(filePath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new InvalidOperationException(
                    $"The record '{Path.GetFileName(filePath)}' could not be opened. {ex.Message}", ex);
            }

            // The document is disposed as soon as this block ends. The record must therefore hold
            // only strings copied out of it, never a JsonElement.
            try
            {
                using JsonDocument document = JsonDocument.Parse(json);
                // Parse fails only on malformed JSON. A well-formed file missing every expected
                // property still returns a record, with empty strings and nulls in place of its
                // values.
                return Read(document.RootElement, filePath);
            }
            catch (JsonException ex)
            {
                throw new InvalidOperationException(
                    $"The record '{Path.GetFileName(filePath)}' is not readable JSON. It may have been edited by " +
                    $"hand or truncated. {ex.Message}", ex);
            }
        }

        private static RecordedAssessment Read(JsonElement root, string filePath)
        {
            // When "versions" is absent, this is a default element whose ValueKind is Undefined.
            // Text then returns null for each version field instead of throwing.
            JsonElement versions = Child(root, "versions");

            // Identity fields (assessmentId, user, title) fall back to an empty string. Version,
            // note and accepted fields stay null when absent, so a caller can tell "not recorded"
            // from "recorded empty".
            return new RecordedAssessment(
                assessmentId: Text(root, "assessmentId") ?? string.Empty,
                recordedUtc: Moment(Text(root, "recordedUtc")),
                user: Text(root, "user") ?? string.Empty,
                projectTitle: Text(Child(root, "model"), "title") ?? string.Empty,
                openings: Openings(root),
                filePath: filePath,
                ruleset: Text(versions, "ruleset"),
                rulesetHash: Text(versions, "rulesetHash"),
                libraryHash: Text(versions, "libraryHash"),
                librarySystems: Text(versions, "librarySystems"),
                plugin: Text(versions, "plugin"),
                note: Text(root, "note"),
                accepted: Text(Child(root, "whatThisProjectAccepted"), "summary"));
        }

        private static IReadOnlyList<RecordedOpening> Openings(JsonElement root)
        {
            var openings = new List<RecordedOpening>();
            // A missing "openings" property, or one that is not an array, gives an empty list and
            // not an error.
            if (!root.TryGetProperty("openings", out JsonElement list) ||
                list.ValueKind != JsonValueKind.Array)
            {
                return openings;
            }

            foreach (JsonElement entry in list.EnumerateArray())
            {
                // Entries are kept in file order. Each array item is read whatever its kind: an
                // item that is not an object produces an opening whose text fields are all empty
                // or null.
                openings.Add(new RecordedOpening(
                    openingId: Text(entry, "openingId") ?? string.Empty,
                    status: Text(entry, "status") ?? string.Empty,
                    statusText: Text(entry, "statusText") ?? Text(entry, "status") ?? string.Empty,
                    reason: Text(entry, "reason") ?? string.Empty,
                    reasonCode: Text(entry, "reasonCode"),
                    matchedSystemReference: Text(entry, "matchedSystemReference"),
                    modelConfiguration: Text(entry, "modelConfiguration"),
                    elementId: Text(entry, "elementId"),
                    checks: Checks(entry),
                    evidence: Strings(entry, "evidence"),
                    manufacturer: Text(entry, "manufacturer"),
                    level: Text(entry, "level"),
                    host: Text(entry, "host"),
                    fireRating: Text(entry, "fireRating"),
                    services: Text(entry, "services"),
                    uniqueId: Text(entry, "uniqueId"),
                    sourceDocument: Text(entry, "sourceDocument")));
            }

            return openings;
        }

        private static IReadOnlyList<string> Strings(JsonElement entry, string name)
        {
            var values = new List<string>();
            if (!entry.TryGetProperty(name, out JsonElement element) ||
                element.ValueKind != JsonValueKind.Array)
            {
                return values;
            }

            foreach (JsonElement item in element.EnumerateArray())
            {
                // Items that are not strings, such as numbers or nulls, are skipped instead of
                // being converted.
                if (item.ValueKind == JsonValueKind.String)
                {
                    values.Add(item.GetString() ?? string.Empty);
                }
            }

            return values;
        }

        private static IReadOnlyList<RecordedCheck> Checks(JsonElement entry)
        {
            var checks = new List<RecordedCheck>();
            if (!entry.TryGetProperty("checks", out JsonElement element) ||
                element.ValueKind != JsonValueKind.Array)
            {
                return checks;
            }

            // Checks follow the same rule as openings: every array item becomes a check, and
            // missing text reads as empty for criterion, label and verdict.
            foreach (JsonElement item in element.EnumerateArray())
            {
                checks.Add(new RecordedCheck(
                    criterion: Text(item, "criterion") ?? string.Empty,
                    label: Text(item, "label") ?? string.Empty,
                    verdict: Text(item, "verdict") ?? string.Empty,
                    model: Text(item, "model"),
                    documented: Text(item, "documented"),
                    why: Text(item, "why")));
            }

            return checks;
        }

        /// <summary>
        /// The element's value as text.
        ///
        /// <para>
        /// A string is returned as it is; a number is accepted too and rendered as text, so a
        /// number stored as one is not a reason to refuse the whole record. Any other kind of
        /// value reads as null.
        /// </para>
        /// </summary>
        private static string Text(JsonElement element, string name)
        {
            // The object check comes first because TryGetProperty throws on any element that is
            // not an object, including the default element Child returns.
            if (element.ValueKind != JsonValueKind.Object ||
                !element.TryGetProperty(name, out JsonElement value))
            {
                return null;
            }

            switch (value.ValueKind)
            {
                case JsonValueKind.String:
                    return value.GetString();
                case JsonValueKind.Number:
                    // ToString on a number returns its raw JSON text, so 1.50 reads back as "1.50"
                    // and not "1.5".
                    return value.ToString();
                default:
                    return null;
            }
        }

        private static JsonElement Child(JsonElement element, string name)
        {
            // Returning default rather than throwing lets lookups chain through absent parents.
            // Every later Text call sees a non-object and returns null.
            return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out JsonElement value)
                ? value
                : default;
        }

        /// <summary>
        /// The record's moment, parsed with the invariant culture.
        ///
        /// <para>
        /// A moment without an offset is taken as UTC, and the result is converted to UTC. A
        /// moment that will not parse comes back as <see cref="DateTimeOffset.MinValue"/>, not
        /// as now: a screen that shows a record should not be able to invent one.
        /// </para>
        /// </summary>
        private static DateTimeOffset Moment(string value)
        {
            // A null value from a missing "recordedUtc" fails TryParse and so also yields
            // MinValue. For example, "2021-03-04T10:00:00+01:00" becomes 09:00 with a zero offset.
            return DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture,
                       System.Globalization.DateTimeStyles.AssumeUniversal |
                       System.Globalization.DateTimeStyles.AdjustToUniversal, out DateTimeOffset parsed)
                ? parsed
                : DateTimeOffset.MinValue;
        }
    }
}
