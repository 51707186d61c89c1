using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Core.Platform
{
    /// <summary>
    /// Keeps a model's assessment records as JSON files: beside the model, in a "BWIC Compliance"
    /// folder next to the model file, so the records travel with the project; in the user's own
    /// folder when the model has no folder or its folder cannot be written to.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>Records are never overwritten.</b> A record is written under a name of its own and moved
    /// into place only where no file of that name exists; a name already taken gets a numbered
    /// twin, so both stand.
    /// </para>
    /// <para>
    /// The files are what <c>JsonAuditTrailReader</c> reads back: the record's id, moment, user,
    /// model, versions, note, what the project accepted and every opening with its checks.
    /// </para>
    /// </remarks>
    public sealed class FileAuditTrailStore
    {
        /// <summary>The folder beside the model that holds its records.</summary>
        public const string FolderName = "BWIC Compliance";

        private const string Extension = ".json";
        private const string UnsavedModel = "Unsaved model";

        private readonly string _modelPath;
        private readonly string _besideModel;
        private readonly string _fallback;

        /// <summary>Creates the store for one model.</summary>
        /// <param name="modelPath">The model file, or null or blank when the model was never saved.</param>
        /// <param name="userDataDirectory">The user's own data folder, where records fall back to.</param>
        public FileAuditTrailStore(string modelPath, string userDataDirectory)
        {
            if (string.IsNullOrWhiteSpace(userDataDirectory))
            {
                throw new ArgumentException("The user's data folder is required.", nameof(userDataDirectory));
            }

            _modelPath = string.IsNullOrWhiteSpace(modelPath) ? null : modelPath.Trim();
            _besideModel = BesideModelFolder(_modelPath);
            _fallback = Path.Combine(userDataDirectory, "Audit Trail", FallbackName(_modelPath));
        }

        /// <summary>
        /// The folder this model's records are kept in: beside the model where it has a folder,
        /// otherwise the user's own.
        /// </summary>
        public string FolderFor()
        {
            return _besideModel ?? _fallback;
        }

        /// <summary>
        /// Writes <paramref name="assessment"/> as a new record and says where it went. Never
        /// replaces a record already there.
        /// </summary>
        /// <exception cref="InvalidOperationException">The record could be written nowhere.</exception>
        public AuditTrailLocation Save(ComplianceAssessment assessment)
        {
            if (assessment == null)
            {
                throw new ArgumentNullException(nameof(assessment));
            }

            string json = Render(assessment);
            string fileName = SafeName(assessment.AssessmentId);

            string besideProblem = null;
            if (_besideModel != null)
            {
                try
                {
                    string written = WriteNew(_besideModel, fileName, json);
                    return new AuditTrailLocation(
                        written,
                        true,
                        "The record is kept beside the model, in its '" + FolderName + "' folder, so it travels with the project.");
                }
                catch (Exception exception) when (IsFileProblem(exception))
                {
                    besideProblem = exception.Message;
                }
            }

            try
            {
                string written = WriteNew(_fallback, fileName, json);
                string why = _besideModel == null
                    ? "The model has not been saved to a folder, so the record is kept in your own BWIC Compliance folder instead."
                    : "The model's folder could not be written to (" + besideProblem.TrimEnd('.') + "), so the record is kept in your own BWIC Compliance folder instead.";
                return new AuditTrailLocation(written, false, why);
            }
            catch (Exception exception) when (IsFileProblem(exception))
            {
                throw new InvalidOperationException(
                    "The record could not be written"
                    + (besideProblem == null ? string.Empty : " beside the model (" + besideProblem.TrimEnd('.') + ")")
                    + (besideProblem == null ? " to '" : " or to '") + _fallback + "': " + exception.Message,
                    exception);
            }
        }

        /// <summary>
        /// Every record of this model, from beside the model and from the user's folder, newest
        /// first. A file whose summary cannot be read is listed as unreadable rather than left out.
        /// </summary>
        public IReadOnlyList<StoredAssessment> List()
        {
            var records = new List<StoredAssessment>();
            if (_besideModel != null)
            {
                AddFrom(_besideModel, true, records);
            }

            AddFrom(_fallback, false, records);

            // Newest first; a record whose moment could not be read goes last, and the path keeps
            // the order stable between two lists of the same files.
            records.Sort((left, right) =>
            {
                if (left.RecordedUtc.HasValue != right.RecordedUtc.HasValue)
                {
                    return left.RecordedUtc.HasValue ? -1 : 1;
                }

                int byTime = Nullable.Compare(right.RecordedUtc, left.RecordedUtc);
                return byTime != 0 ? byTime : string.Compare(left.FilePath, right.FilePath, StringComparison.OrdinalIgnoreCase);
            });
            return records;
        }

        /// <summary>
        /// The record as the JSON the audit-trail reader reads back.
        /// </summary>
        internal static string Render(ComplianceAssessment assessment)
        {
            var json = new JsonText();
            json.Property("assessmentId", assessment.AssessmentId);
            json.Property("recordedUtc", Moment(assessment.RecordedUtc));
            json.Property("user", assessment.User);

            json.StartObject("model")
                .Property("title", assessment.ProjectTitle)
                .Property("projectKey", assessment.ProjectKey)
                .Property("path", assessment.ModelPath)
                .Property("revitVersion", assessment.RevitVersion)
                .EndObject();

            VersionStamp versions = assessment.Versions;
            if (versions != null)
            {
                json.StartObject("versions")
                    .Property("ruleset", versions.RulesetReference)
                    .Property("rulesetHash", versions.RulesetHash)
                    .Property("libraryHash", versions.LibraryHash)
                    .Property("librarySystems", versions.LibrarySystemCount)
                    .Property("plugin", versions.PluginVersion)
                    .EndObject();
            }

            json.Property("note", assessment.Note);

            if (assessment.Accepted != null)
            {
                json.StartObject("whatThisProjectAccepted")
                    .Property("summary", assessment.Accepted)
                    .EndObject();
            }

            ParameterWriteSummary write = assessment.ParameterWrite;
            if (write != null)
            {
                json.StartObject("parameterWrite")
                    .Property("writtenUtc", Moment(write.WrittenUtc))
                    .Property("user", write.User)
                    .Property("openingsWritten", write.OpeningsWritten)
                    .Property("valuesWritten", write.ValuesWritten)
                    .Property("valuesFailed", write.ValuesFailed)
                    .StartArray("parameters");
                foreach (string parameter in write.Parameters)
                {
                    json.Value(parameter);
                }

                json.EndArray().EndObject();
            }

            json.StartArray("openings");
            foreach (RecordedOpening opening in assessment.Openings)
            {
                json.StartObject()
                    .Property("openingId", opening.OpeningId)
                    .Property("status", opening.Status)
                    .Property("statusText", opening.StatusText)
                    .Property("reason", opening.Reason)
                    .Property("reasonCode", opening.ReasonCode)
                    .Property("matchedSystemReference", opening.MatchedSystemReference)
                    .Property("modelConfiguration", opening.ModelConfiguration)
                    .Property("elementId", opening.ElementId)
                    .StartArray("checks");
                foreach (RecordedCheck check in opening.Checks)
                {
                    json.StartObject()
                        .Property("criterion", check.Criterion)
                        .Property("label", check.Label)
                        .Property("verdict", check.Verdict)
                        .Property("model", check.Model)
                        .Property("documented", check.Documented)
                        .Property("why", check.Why)
                        .EndObject();
                }

                json.EndArray().StartArray("evidence");
                foreach (string evidence in opening.Evidence)
                {
                    json.Value(evidence);
                }

                json.EndArray()
                    .Property("manufacturer", opening.Manufacturer)
                    .Property("level", opening.Level)
                    .Property("host", opening.Host)
                    .Property("fireRating", opening.FireRating)
                    .Property("services", opening.Services)
                    .Property("uniqueId", opening.UniqueId)
                    .Property("sourceDocument", opening.SourceDocument)
                    .EndObject();
            }

            json.EndArray();
            return json.Finish() + Environment.NewLine;
        }

        /// <summary>
        /// Writes <paramref name="json"/> into <paramref name="folder"/> under
        /// <paramref name="fileName"/>, or a numbered twin of it where that name is taken, and
        /// returns the file written. The text goes to a temporary file first and is then moved
        /// into place, and a move never replaces a file, so no record is ever overwritten or left
        /// half-written.
        /// </summary>
        private static string WriteNew(string folder, string fileName, string json)
        {
            Directory.CreateDirectory(folder);

            string temporary = Path.Combine(folder, "." + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture) + ".tmp");
            try
            {
                using (var stream = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                {
                    writer.Write(json);
                }

                for (int attempt = 1; attempt <= 999; attempt++)
                {
                    string target = Path.Combine(folder, attempt == 1
                        ? fileName + Extension
                        : fileName + " (" + attempt.ToString(CultureInfo.InvariantCulture) + ")" + Extension);
                    if (File.Exists(target))
                    {
                        continue;
                    }

                    try
                    {
                        File.Move(temporary, target);
                        return target;
                    }
                    catch (IOException) when (File.Exists(target))
                    {
                        // Another writer took the name between the check and the move; the next
                        // name is tried, and the file already there is left as it is.
                    }
                }

                throw new IOException("Every name for the record '" + fileName + "' is already taken in '" + folder + "'.");
            }
            finally
            {
                // Only a temporary file that was not moved into place is still here.
                try
                {
                    if (File.Exists(temporary))
                    {
                        File.Delete(temporary);
                    }
                }
                catch (Exception exception) when (IsFileProblem(exception))
                {
                    // A temporary file that cannot be removed is hidden and harmless; the outcome
                    // of the write is what the caller needs.
                }
            }
        }

        private static void AddFrom(string folder, bool besideModel, List<StoredAssessment> records)
        {
            string[] files;
            try
            {
                if (!Directory.Exists(folder))
                {
                    return;
                }

                files = Directory.GetFiles(folder, "*" + Extension);
            }
            catch (Exception exception) when (IsFileProblem(exception))
            {
                // A folder that cannot be listed holds nothing this list can show.
                return;
            }

            foreach (string file in files)
            {
                // Temporary files of a write in progress start with a dot and are not records.
                if (Path.GetFileName(file).StartsWith(".", StringComparison.Ordinal))
                {
                    continue;
                }

                records.Add(Summarise(file, besideModel));
            }
        }

        /// <summary>The first lines of a record: enough to list it without reading it in full.</summary>
        private static StoredAssessment Summarise(string file, bool besideModel)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            try
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
                {
                    JsonElement root = document.RootElement;
                    if (root.ValueKind != JsonValueKind.Object)
                    {
                        return Unreadable(file, name, besideModel);
                    }

                    string id = Text(root, "assessmentId");
                    int? openings = root.TryGetProperty("openings", out JsonElement list) && list.ValueKind == JsonValueKind.Array
                        ? list.GetArrayLength()
                        : (int?)null;
                    string title = root.TryGetProperty("model", out JsonElement model) ? Text(model, "title") : null;

                    return new StoredAssessment(
                        file,
                        string.IsNullOrWhiteSpace(id) ? name : id,
                        ParseMoment(Text(root, "recordedUtc")),
                        Text(root, "user"),
                        title,
                        openings,
                        besideModel,
                        true);
                }
            }
            catch (JsonException)
            {
                return Unreadable(file, name, besideModel);
            }
            catch (Exception exception) when (IsFileProblem(exception))
            {
                return Unreadable(file, name, besideModel);
            }
        }

        private static StoredAssessment Unreadable(string file, string name, bool besideModel)
        {
            return new StoredAssessment(file, name, null, null, null, null, besideModel, false);
        }

        private static string Text(JsonElement element, string name)
        {
            return element.ValueKind == JsonValueKind.Object
                && element.TryGetProperty(name, out JsonElement value)
                && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;
        }

        /// <summary>
        /// The folder beside the model: "BWIC Compliance", then one folder per model file, so two
        /// models saved side by side keep their records apart. Null for a model with no folder on
        /// disk, such as one never saved or kept in the cloud.
        /// </summary>
        private static string BesideModelFolder(string modelPath)
        {
            if (modelPath == null)
            {
                return null;
            }

            try
            {
                if (!Path.IsPathRooted(modelPath))
                {
                    return null;
                }

                string folder = Path.GetDirectoryName(modelPath);
                string model = Path.GetFileNameWithoutExtension(modelPath);
                if (string.IsNullOrWhiteSpace(folder) || string.IsNullOrWhiteSpace(model))
                {
                    return null;
                }

                return Path.Combine(folder, FolderName, SafeName(model));
            }
            catch (ArgumentException)
            {
                // A path with characters no file system accepts has no folder to write beside.
                return null;
            }
        }

        /// <summary>
        /// The model's folder under the user's own: its name and a short fingerprint of its full
        /// path, so two models of the same name in different places are kept apart.
        /// </summary>
        private static string FallbackName(string modelPath)
        {
            if (modelPath == null)
            {
                return UnsavedModel;
            }

            string model;
            try
            {
                model = Path.GetFileNameWithoutExtension(modelPath);
            }
            catch (ArgumentException)
            {
                model = null;
            }

            byte[] hash;
            using (SHA256 sha = SHA256.Create())
            {
                // Upper-cased, because the same file reached with different capitals is the same
                // model on Windows.
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(modelPath.ToUpperInvariant()));
            }

            var fingerprint = new StringBuilder(8);
            for (int i = 0; i < 4; i++)
            {
                fingerprint.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture));
            }

            return (string.IsNullOrWhiteSpace(model) ? "Model" : SafeName(model)) + " " + fingerprint;
        }

        /// <summary>A name every file system accepts: characters it refuses become '-'.</summary>
        private static string SafeName(string name)
        {
            var safe = new StringBuilder(name.Length);
            var invalid = new HashSet<char>(Path.GetInvalidFileNameChars());
            // Windows refuses these even where the platform running this would not.
            foreach (char c in "<>:\"/\\|?*")
            {
                invalid.Add(c);
            }

            foreach (char c in name.Trim())
            {
                safe.Append(invalid.Contains(c) || char.IsControl(c) ? '-' : c);
            }

            // A name made only of dots or spaces names no file.
            string result = safe.ToString().Trim().TrimEnd('.');
            return result.Length == 0 ? "record" : result;
        }

        private static string Moment(DateTimeOffset moment)
        {
            return moment.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        private static DateTimeOffset? ParseMoment(string text)
        {
            return DateTimeOffset.TryParse(
                text,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                out DateTimeOffset parsed)
                ? parsed
                : (DateTimeOffset?)null;
        }

        private static bool IsFileProblem(Exception exception)
        {
            return exception is IOException
                || exception is UnauthorizedAccessException
                || exception is NotSupportedException
                || exception is System.Security.SecurityException;
        }
    }
}
