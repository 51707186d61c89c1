using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using BWICCompliance.Core.Model.Assessment;

namespace BWICCompliance.Rules.Advice
{
    /// <summary>
    /// The action for each failure cause, read from <c>Library/advice/*.json</c>.
    /// <para>One <c>version</c> tag per file, read strictly enough that a malformed catalogue
    /// is an <see cref="InvalidOperationException"/> that names the file, and returned not
    /// thrown by <see cref="FromDirectory"/> so the engine can run with a disclosed problem.</para>
    /// </summary>
    public sealed class AdviceCatalogue
    {
        /// <summary>
        /// Keyed ordinally by cause code; each list keeps the catalogue file's entry order.
        /// </summary>
        private readonly Dictionary<string, List<SuggestedAction>> _byCause;

        private AdviceCatalogue(Dictionary<string, List<SuggestedAction>> byCause, string version)
        {
            _byCause = byCause;
            Version  = version;
        }

        /// <summary>The <c>version</c> tag of the file this catalogue was read from.</summary>
        public string Version { get; }

        /// <summary>The number of causes that have advice.</summary>
        public int Count { get { return _byCause.Count; } }

        /// <summary>
        /// Parses one catalogue file's text.
        /// <para>Rejects an action for a cause the engine never emits. Advice that nothing can
        /// ever show is either a typo in the cause or a wish list held as data, and silently
        /// dropping it would leave a gap no one is told about.</para>
        /// </summary>
        /// <exception cref="InvalidOperationException">The file is malformed.</exception>
        public static AdviceCatalogue Read(string json, string source = "(inline)")
        {
            // Blank or whitespace-only text is rejected before parsing, so the message says empty
            // rather than reporting a JSON error.
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new InvalidOperationException("The advice catalogue '" + source + "' is empty.");
            }

            var byCause = new Dictionary<string, List<SuggestedAction>>(StringComparer.Ordinal);

            JsonDocument document;
            try
            {
                // Comments and trailing commas are tolerated, so a hand-edited catalogue still
                // parses.
                document = JsonDocument.Parse(json, new JsonDocumentOptions
                {
                    CommentHandling = JsonCommentHandling.Skip,
                    AllowTrailingCommas = true
                });
            }
            catch (JsonException ex)
            {
                // Rethrown as InvalidOperationException so that every malformed-catalogue failure
                // has one exception type and names its source.
                throw new InvalidOperationException("The advice catalogue '" + source + "' is not valid JSON: " + ex.Message);
            }

            using (document)
            {
                JsonElement root = document.RootElement;

                // A missing or non-string version does not fail the read; it is reported as
                // "unversioned".
                string version = root.TryGetProperty("version", out JsonElement v) &&
                                 v.ValueKind == JsonValueKind.String
                    ? v.GetString()
                    : "unversioned";

                if (!root.TryGetProperty("advice", out JsonElement advice) ||
                    advice.ValueKind != JsonValueKind.Array)
                {
                    throw new InvalidOperationException("The advice catalogue '" + source + "' has no 'advice' array.");
                }

                foreach (JsonElement entry in advice.EnumerateArray())
                {
                    string cause = Text(entry, "cause", source);

                    // Checked before the action is built, so an unknown cause is reported even
                    // when the rest of its entry is also malformed.
                    if (!FailureCauses.IsKnown(cause))
                    {
                        throw new InvalidOperationException(
                            "The advice catalogue '" + source + "' has advice for '" + cause + "', which this " +
                            "engine never reports. Known causes: " + String.Join(", ", FailureCauses.All) + ".");
                    }

                    // actionCode and title are required and trimmed; detail defaults to empty;
                    // owner defaults to ProjectTeam when absent.
                    var action = new SuggestedAction(
                        actionCode:                Text(entry, "actionCode", source),
                        title:                     Text(entry, "title",      source),
                        detail:                    Optional(entry, "detail") ?? String.Empty,
                        owner:                     Owner(entry, source),
                        requiresSpecialistInput:   entry.TryGetProperty("requiresSpecialistInput", out JsonElement s) &&
                                                   s.ValueKind == JsonValueKind.True);

                    // Duplicate causes are allowed: a second entry for the same cause appends to
                    // the list rather than replacing it.
                    List<SuggestedAction> list;
                    if (!byCause.TryGetValue(cause, out list))
                    {
                        list = new List<SuggestedAction>();
                        byCause[cause] = list;
                    }
                    list.Add(action);
                }

                return new AdviceCatalogue(byCause, version);
            }
        }

        /// <summary>
        /// Loads the first catalogue file, in ordinal path order, in <paramref name="directory"/>.
        /// <para>A missing or unreadable catalogue is not an error: this returns
        /// <see cref="Empty"/> and reports the problem.</para>
        /// </summary>
        public static AdviceCatalogue FromDirectory(string directory, out string problem)
        {
            // Stays null only when a catalogue file was found and read; every other path sets it.
            problem = null;

            try
            {
                if (!String.IsNullOrWhiteSpace(directory) && Directory.Exists(directory))
                {
                    string[] files = Directory.GetFiles(directory, "*.json");
                    // Ordinal sort keeps the chosen file the same across platforms, whatever order
                    // the file system lists them in.
                    Array.Sort(files, StringComparer.Ordinal);

                    if (files.Length > 0)
                    {
                        // A package carries one catalogue. Reading the first in path order is
                        // deterministic; reading several and merging would make a duplicated
                        // cause's action order depend on which file sorted first.
                        return Read(File.ReadAllText(files[0]), Path.GetFileName(files[0]));
                    }
                }
                // Reached when the directory is blank, missing or holds no .json file.
                problem = "No advice catalogue found in '" + directory + "'.";
            }
            catch (Exception ex)
            {
                // Catches parse failures from Read as well as I/O errors, so a malformed catalogue
                // also ends in Empty with its message as the problem.
                problem = ex.Message;
            }

            return Empty;
        }

        /// <summary>
        /// The actions for a cause. An unknown cause has none.
        /// <para>Unknown rather than an error, so a catalogue that omits a cause is a gap the
        /// advice finds, not a crash the engine suffers.</para>
        /// </summary>
        public IReadOnlyList<SuggestedAction> For(string causeCode)
        {
            // The returned list is the catalogue's own; callers must not cast it back and modify
            // it.
            return _byCause.TryGetValue(causeCode, out List<SuggestedAction> actions)
                ? actions
                : Array.Empty<SuggestedAction>();
        }

        private static string Text(JsonElement parent, string name, string source)
        {
            // A missing, non-string or whitespace-only value counts as absent, so a required field
            // cannot be blank.
            if (!parent.TryGetProperty(name, out JsonElement value) ||
                value.ValueKind != JsonValueKind.String ||
                String.IsNullOrWhiteSpace(value.GetString()))
            {
                throw new InvalidOperationException(
                    "The advice catalogue '" + source + "' has an entry with no '" + name + "'.");
            }
            return value.GetString().Trim();
        }

        private static string Optional(JsonElement parent, string name)
        {
            // A value of any kind other than string is treated as absent, not as an error.
            return parent.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;
        }

        private static ActionOwner Owner(JsonElement entry, string source)
        {
            string text = Optional(entry, "owner");
            if (String.IsNullOrWhiteSpace(text))
            {
                return ActionOwner.ProjectTeam;
            }

            // Accepts "PROJECT_TEAM", "project_team" and "ProjectTeam" alike -- a cause file and
            // a C# enum do not share a casing convention, and case is not enough to call one mismatched.
            string normalised = text.Replace("_", String.Empty).Trim();

            foreach (string name in Enum.GetNames(typeof(ActionOwner)))
            {
                if (String.Equals(name, normalised, StringComparison.OrdinalIgnoreCase))
                {
                    return (ActionOwner)Enum.Parse(typeof(ActionOwner), name);
                }
            }

            // An unrecognised owner is fatal rather than defaulted, so a misspelt owner is not
            // silently reassigned to the project team.
            throw new InvalidOperationException(
                "The advice catalogue '" + source + "' names an owner '" + text + "' that does not exist. " +
                "Known owners: " + String.Join(", ", Enum.GetNames(typeof(ActionOwner))) + ".");
        }

        /// <summary>No advice. Used when no catalogue could be read.</summary>
        public static AdviceCatalogue Empty { get; } =
            new AdviceCatalogue(new Dictionary<string, List<SuggestedAction>>(StringComparer.Ordinal), "none");
    }
}
