using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Database.Settings
{
	/// <summary>
	/// Settings-store adapter that keeps each project's rules in small
	/// JSON documents under a root folder.
	/// </summary>
	/// <remarks>
	/// Every project's rules live in their own folder, so projects cannot collide.
	/// Unknown properties are ignored and missing ones take the defaults.
	/// </remarks>
	public sealed class JsonProjectSettingsStore : IProjectSettingsStore
	{
		/// <summary>
		/// File name used for the detection settings.
		/// </summary>
		private const string DetectionFileName = "detection-settings.json";

		/// <summary>
		/// File name used for the intersection thresholds. Stored apart from the detection file - see <see cref="IProjectSettingsStore.LoadIntersectionSettings"/> for why.
		/// </summary>
		private const string IntersectionFileName = "intersection-settings.json";

		/// <summary>
		/// File name used for the parameter mappings.
		/// </summary>
		private const string MappingFileName = "parameter-mappings.json";

		/// <summary>
		/// File name used for the service classification.
		/// </summary>
		private const string ClassificationFileName = "service-classification.json";
		/// <summary>
		/// Like the files above, each is stored under the project's own folder by PathFor.
		/// </summary>
		private const string WriteBackFileName = "parameter-write-back.json";
		private const string PackageMappingFileName = "package-mapping.json";
		private const string AssessmentFileName = "assessment-settings.json";
		private const string ScanScopeFileName = "scan-scope.json";
		/// <summary>
		/// Shared serializer settings. Enums are written as names so the document stays readable,
		/// and unknown properties are ignored so an older build can still load a newer document.
		/// </summary>
		private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
		{
			WriteIndented = true,
			PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
			PropertyNameCaseInsensitive = true,
			DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
			Converters = { new JsonStringEnumConverter() },
			// Comments and trailing commas are tolerated so a hand-edited document is accepted.
			ReadCommentHandling = JsonCommentHandling.Skip,
			AllowTrailingCommas = true,
			// Stops '&' '<' and quotes being turned into \u0026 etc.
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			IgnoreReadOnlyProperties = true
		};

		/// <summary>
		/// Every project folder sits under a "projects" folder inside this root.
		/// </summary>
		private readonly string _rootDirectory;
		private readonly IAppLogger _logger;

		public JsonProjectSettingsStore(string rootDirectory, IAppLogger logger)
		{
			if (string.IsNullOrWhiteSpace(rootDirectory))
			{
				throw new ArgumentException("A root directory is required.", nameof(rootDirectory));
			}

			// The root is only stored here; folders are created on the first save by
			// WriteAtomically.
			_rootDirectory = rootDirectory;

			IAppLogger scoped = logger?.ForScope(nameof(JsonProjectSettingsStore));

			if (scoped is null)
			{
				throw new ArgumentNullException(nameof(logger));
			}

			_logger = scoped;
		}

		public BwicDetectionSettings LoadDetectionSettings(string projectKey)
		{
			string path = PathFor(projectKey, DetectionFileName);

			// A missing file is the normal state of a new project, so defaults are returned and
			// nothing is written.
			if (!File.Exists(path))
			{
				_logger.Info("No saved settings at '" + path + "'. Using defaults.");
				return BwicDetectionSettings.CreateDefault();
			}

			try
			{
				string json = File.ReadAllText(path, Encoding.UTF8);
				BwicDetectionSettings loaded = JsonSerializer.Deserialize<BwicDetectionSettings>(json, SerializerOptions);

				if (loaded is null)
				{
					_logger.Warn("Settings file '" + path + "' deserialised to null. Using defaults.");
					return BwicDetectionSettings.CreateDefault();
				}

				// A file that parses but fails validation is refused with an exception rather than
				// replaced by defaults, so a bad hand edit is reported and not silently discarded.
				IReadOnlyList<string> problems = loaded.Validate();

				if (problems.Count > 0)
				{
					throw new InvalidOperationException(
						"The settings file '" + path + "' is not usable:" + Environment.NewLine
						+ string.Join(Environment.NewLine, problems));
				}

				_logger.Info("Loaded settings from '" + path + "'.");
				return loaded;
			}
			catch (JsonException ex)
			{
				// Detection, intersection, mapping, write-back, classification and assessment
				// loads all turn bad JSON into this exception, while scan scope and package
				// mappings fall back to defaults.
				throw new InvalidOperationException("The settings file '" + path + "' is not valid JSON: " + ex.Message, ex);
			}
		}

		public void SaveDetectionSettings(string projectKey, BwicDetectionSettings settings)
		{
			if (settings is null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			// Saving validates first, so a document this store wrote always passes the same check
			// on loading.
			IReadOnlyList<string> problems = settings.Validate();

			if (problems.Count > 0)
			{
				throw new ArgumentException(
					"Refusing to save unusable detection settings:" + Environment.NewLine
					+ string.Join(Environment.NewLine, problems),
					nameof(settings));
			}

			// Nothing is logged here; WriteAtomically logs the path once the file is in place.
			WriteAtomically(PathFor(projectKey, DetectionFileName), settings);
		}
		public IntersectionSettings LoadIntersectionSettings(string projectKey)
		{
			string path = PathFor(projectKey, IntersectionFileName);

			if (!File.Exists(path))
			{
				_logger.Info("No saved intersection settings at '" + path + "'. Using defaults.");
				return IntersectionSettings.CreateDefault();
			}

			try
			{
				string json = File.ReadAllText(path, Encoding.UTF8);
				IntersectionSettings loaded = JsonSerializer.Deserialize<IntersectionSettings>(json, SerializerOptions);

				if (loaded is null)
				{
					_logger.Warn("Intersection settings at '" + path + "' deserialised to null. Using defaults.");
					return IntersectionSettings.CreateDefault();
				}

				IReadOnlyList<string> problems = loaded.Validate();

				if (problems.Count > 0)
				{
					throw new InvalidOperationException(
						"The settings file '" + path + "' is not usable:" + Environment.NewLine
						+ string.Join(Environment.NewLine, problems));
				}

				_logger.Info("Loaded intersection settings from '" + path + "'.");
				return loaded;
			}
			catch (JsonException ex)
			{
				throw new InvalidOperationException("The settings file '" + path + "' is not valid JSON: " + ex.Message, ex);
			}
		}
		public ScanScopeSettings LoadScanScope(string projectKey)
		{
			string path = PathFor(projectKey, ScanScopeFileName);

			if (!File.Exists(path))
			{
				// No log line for a missing scope, unlike the other loads; the default scope
				// searches every model.
				return ScanScopeSettings.CreateDefault();
			}

			try
			{
				ScanScopeDocument document = JsonSerializer.Deserialize<ScanScopeDocument>(
					File.ReadAllText(path, Encoding.UTF8), SerializerOptions);

				if (document is null)
				{
					_logger.Warn("Scan scope at '" + path + "' deserialised to null. Using defaults.");
					return ScanScopeSettings.CreateDefault();
				}

				bool damaged;
				// "Damaged" means the file lists sources but none of them has a display name, as
				// set by ToSettings.
				ScanScopeSettings loaded = document.ToSettings(out damaged);

				if (damaged)
				{
					// Every model gone, though some were chosen. An empty scope would search
					// nothing at all and so find nothing - a file that cannot say what it chose
					// must not stop a scan finding anything.
					_logger.Warn("The scan scope at '" + path + "' names no model at all - "
						+ "it was written by a build that could not save which models to "
						+ "search, so the choice in it is gone. Every model is searched "
						+ "until the Scan Model window is used to choose again, because a "
						+ "scope that lost its content must not narrow a scan.");
					return ScanScopeSettings.CreateDefault();
				}

				// Describe is logged on load and on save so the log shows which models a scan will
				// search.
				_logger.Info("Loaded scan scope from '" + path + "': " + Describe(loaded) + ".");
				return loaded;
			}
			catch (JsonException ex)
			{
				// A damaged scope file must not stop scanning - the project's own settings
				// remain the safe place to search from.
				_logger.Warn("The scan scope at '" + path + "' is not valid JSON ("
					+ ex.Message + "). Falling back to the project's own settings.");
				return ScanScopeSettings.CreateDefault();
			}
		}

		public void SaveScanScope(string projectKey, ScanScopeSettings scope)
		{
			if (scope is null)
			{
				throw new ArgumentNullException(nameof(scope));
			}

			// Separate from the detection settings so a scope change reads as what it is,
			// and so the store reports which models were chosen.
			WriteAtomically(PathFor(projectKey, ScanScopeFileName), ScanScopeDocument.From(scope));
			// projectKey is logged as given rather than as a path, since the path depends on the
			// hashed folder name.
			_logger.Info("Saved scan scope for '" + projectKey + "': " + Describe(scope) + ".");
		}
		public void SaveIntersectionSettings(string projectKey, IntersectionSettings settings)
		{
			if (settings is null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			IReadOnlyList<string> problems = settings.Validate();

			if (problems.Count > 0)
			{
				throw new ArgumentException(
					"Refusing to save unusable intersection settings:" + Environment.NewLine
					+ string.Join(Environment.NewLine, problems),
					nameof(settings));
			}

			WriteAtomically(PathFor(projectKey, IntersectionFileName), settings);
		}
		public ParameterMappingSettings LoadParameterMappings(string projectKey)
		{
			string path = PathFor(projectKey, MappingFileName);

			if (!File.Exists(path))
			{
				_logger.Info("No saved parameter mappings at '" + path + "'. Using defaults.");
				return ParameterMappingSettings.CreateDefault();
			}

			try
			{
				string json = File.ReadAllText(path, Encoding.UTF8);
				ParameterMappingSettings loaded = JsonSerializer.Deserialize<ParameterMappingSettings>(json, SerializerOptions);

				if (loaded is null)
				{
					_logger.Warn("Parameter mappings at '" + path + "' deserialised to null. Using defaults.");
					return ParameterMappingSettings.CreateDefault();
				}

				IReadOnlyList<string> problems = loaded.Validate();

				if (problems.Count > 0)
				{
					throw new InvalidOperationException(
						"The settings file '" + path + "' is not usable:" + Environment.NewLine
						+ string.Join(Environment.NewLine, problems));
				}

				_logger.Info("Loaded parameter mappings from '" + path + "'.");
				return loaded;
			}
			catch (JsonException ex)
			{
				throw new InvalidOperationException("The settings file '" + path + "' is not valid JSON: " + ex.Message, ex);
			}
		}

		public void SaveParameterMappings(string projectKey, ParameterMappingSettings mappings)
		{
			if (mappings is null)
			{
				throw new ArgumentNullException(nameof(mappings));
			}

			IReadOnlyList<string> problems = mappings.Validate();

			if (problems.Count > 0)
			{
				throw new ArgumentException(
					"Refusing to save unusable parameter mappings:" + Environment.NewLine
					+ string.Join(Environment.NewLine, problems),
					nameof(mappings));
			}

			WriteAtomically(PathFor(projectKey, MappingFileName), mappings);
		}
        public ParameterWriteSettings LoadParameterWriteSettings(string projectKey)
        {
            string path = PathFor(projectKey, WriteBackFileName);

            if (!File.Exists(path))
            {
                // The default has writing back off, so a project without this file never writes
                // parameters.
                _logger.Info("No parameter write-back settings at '" + path + "'. Writing back is off.");
                return ParameterWriteSettings.CreateDefault();
            }

            try
            {
                string json = File.ReadAllText(path, Encoding.UTF8);
                ParameterWriteSettings loaded = JsonSerializer.Deserialize<ParameterWriteSettings>(json, SerializerOptions);

                if (loaded is null)
                {
                    _logger.Warn("Parameter write-back settings at '" + path + "' deserialised to null. Writing back is off.");
                    return ParameterWriteSettings.CreateDefault();
                }

                IReadOnlyList<string> problems = loaded.Validate();

                if (problems.Count > 0)
                {
                    throw new InvalidOperationException(
                        "The settings file '" + path + "' is not usable:" + Environment.NewLine
                        + string.Join(Environment.NewLine, problems));
                }

                _logger.Info("Loaded parameter write-back settings from '" + path + "' (writing back is "
                             + (loaded.Enabled ? "on" : "off") + ").");
                return loaded;
            }
            catch (JsonException ex)
            {
                throw new InvalidOperationException(
                    "The settings file '" + path + "' is not valid JSON: " + ex.Message, ex);
            }
        }

        public void SaveParameterWriteSettings(string projectKey, ParameterWriteSettings settings)
        {
            if (settings is null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            IReadOnlyList<string> problems = settings.Validate();

            if (problems.Count > 0)
            {
                throw new ArgumentException(
                    "Refusing to save unusable write-back settings:" + Environment.NewLine
                    + string.Join(Environment.NewLine, problems),
                    nameof(settings));
            }

            WriteAtomically(PathFor(projectKey, WriteBackFileName), settings);
        }
		public ServiceClassificationSettings LoadServiceClassification(string projectKey)
		{
			string path = PathFor(projectKey, ClassificationFileName);

			if (!File.Exists(path))
			{
				// No such file yet is the normal case for a new project: the shipped starter
				// ruleset is the answer, not nothing.
				_logger.Info("No saved classification rules at '" + path + "'. Using defaults.");
				return ServiceClassificationSettings.CreateDefault();
			}

			try
			{
				string json = File.ReadAllText(path, Encoding.UTF8);
				ServiceClassificationSettings loaded =
					JsonSerializer.Deserialize<ServiceClassificationSettings>(json, SerializerOptions);

				if (loaded is null)
				{
					_logger.Warn("Classification rules at '" + path + "' deserialised to null. Using defaults.");
					return ServiceClassificationSettings.CreateDefault();
				}

				// Built-in rules missing from the file are appended before validation, so the
				// check sees the full ruleset.
				IReadOnlyList<string> adopted = loaded.AdoptMissingBuiltIns();

				if (adopted.Count > 0)
				{
					// See AdoptMissingBuiltIns for why this is an append and not a replace.
					_logger.Info(adopted.Count + " classification rule(s) shipped with this version "
						+ "were added to '" + path + "': " + string.Join(", ", adopted) + ". They are "
						+ "appended, so this project's own rules still win. To switch one off, "
						+ "disable it rather than delete it - a disabled rule keeps its id and is "
						+ "never re-added.");
				}

				IReadOnlyList<string> problems = loaded.Validate();

				if (problems.Count > 0)
				{
					throw new InvalidOperationException(
						"The settings file '" + path + "' is not usable:" + Environment.NewLine
						+ string.Join(Environment.NewLine, problems));
				}

				// Modernised only after validation passes, so an unusable file is refused before
				// any mapping is changed.
				IReadOnlyList<string> modernised = MaterialMapping.Modernise(loaded);

				if (modernised.Count > 0)
				{
					// A mapping is one material. Matching it as a substring would give every
					// material that merely contains its name that material's reading, so older
					// mappings are upgraded to exact matches and reported here.
					_logger.Info(modernised.Count + " material mapping(s) in '" + path + "' now match the material name "
						+ "exactly rather than as a substring: " + string.Join(", ", modernised)
						+ ". A mapping names one material, and matching it as a substring gave "
						+ "that material's reading to every other name containing it. If any of "
						+ "these no longer decides anything, it was matching a name the model "
						+ "does not have.");
				}

				// The additions and upgrades made above live only in the returned object; the file
				// on disk changes only when the settings are saved.
				_logger.Info(string.Format("Loaded {0} classification rules from '{1}'.", loaded.Rules.Count, path));
				return loaded;
			}
			catch (JsonException ex)
			{
				throw new InvalidOperationException("The settings file '" + path + "' is not valid JSON: " + ex.Message, ex);
			}
		}

		public void SaveServiceClassification(string projectKey, ServiceClassificationSettings settings)
		{
			if (settings is null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			IReadOnlyList<string> problems = settings.Validate();

			if (problems.Count > 0)
			{
				throw new ArgumentException(
					"Refusing to save an unusable classification ruleset:" + Environment.NewLine
					+ string.Join(Environment.NewLine, problems),
					nameof(settings));
			}

			WriteAtomically(PathFor(projectKey, ClassificationFileName), settings);
		}
		public AssessmentSettings LoadAssessmentSettings(string projectKey)
		{
			string path = PathFor(projectKey, AssessmentFileName);

			if (!File.Exists(path))
			{
				_logger.Info("No saved assessment settings at '" + path + "'. The ruleset decides.");
				return AssessmentSettings.CreateDefault();
			}

			try
			{
				AssessmentSettings loaded = JsonSerializer.Deserialize<AssessmentSettings>(
					File.ReadAllText(path, Encoding.UTF8), SerializerOptions);

				if (loaded is null)
				{
					_logger.Warn("Assessment settings at '" + path + "' deserialised to null. "
						+ "The ruleset decides.");
					return AssessmentSettings.CreateDefault();
				}

				IReadOnlyList<string> problems = loaded.Validate();

				if (problems.Count > 0)
				{
					throw new InvalidOperationException(
						"The settings file '" + path + "' is not usable:" + Environment.NewLine
						+ string.Join(Environment.NewLine, problems));
				}

				_logger.Info("Loaded assessment settings from '" + path + "'. " + loaded.Describe());
				return loaded;
			}
			catch (JsonException ex)
			{
				throw new InvalidOperationException(
					"The settings file '" + path + "' is not valid JSON: " + ex.Message, ex);
			}
		}

		public void SaveAssessmentSettings(string projectKey, AssessmentSettings settings)
		{
			if (settings is null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			IReadOnlyList<string> problems = settings.Validate();

			if (problems.Count > 0)
			{
				throw new ArgumentException(
					"Refusing to save unusable assessment settings:" + Environment.NewLine
					+ string.Join(Environment.NewLine, problems),
					nameof(settings));
			}

			string path = PathFor(projectKey, AssessmentFileName);

			// Written atomically - see WriteAtomically - so a crash cannot leave half a document.
			WriteAtomically(path, settings);
			_logger.Info("Saved assessment settings for '" + projectKey + "'. " + settings.Describe());
		}
		public PackageMappingSettings LoadPackageMappings(string projectKey)
		{
			string path = PathFor(projectKey, PackageMappingFileName);

			if (!File.Exists(path))
			{
				_logger.Info("No package mappings at '" + path + "'. No opening is attributed yet.");
				return PackageMappingSettings.CreateDefault();
			}

			try
			{
				string json = File.ReadAllText(path, Encoding.UTF8);
				PackageMappingSettings loaded =
					JsonSerializer.Deserialize<PackageMappingSettings>(json, SerializerOptions);

				if (loaded is null)
				{
					_logger.Warn("Package mappings at '" + path + "' deserialised to null. "
						+ "No opening is attributed.");
					return PackageMappingSettings.CreateDefault();
				}

				// Corrected here once, and reported, rather than refused, because refusing
				// would lose the openings that are correct.
				int dropped = loaded.DropUnusableRows();

				if (dropped > 0)
				{
					_logger.Warn(string.Format(
						"Dropped {0} unusable package mapping(s) from '{1}'. ",
						dropped,
						path)
						+ "They name no opening — most likely they were written by an "
						+ "earlier version that mapped family names. Those openings need "
						+ "assigning again.");
				}

				IReadOnlyList<string> problems = loaded.Validate();

				if (problems.Count > 0)
				{
					// Unlike the other loads, validation problems here are only logged and the
					// settings are still returned.
					_logger.Warn("The package mappings at '" + path + "' have problems, and are used as they are:"
						+ Environment.NewLine + string.Join(Environment.NewLine, problems));
				}

				_logger.Info(string.Format(
					"Loaded {0} package mapping(s) from '{1}'.",
					loaded.Assignments.Count,
					path));
				return loaded;
			}
			catch (JsonException ex)
			{
				// A bad document must not stop the rest of the UI - the project's other
				// settings are not held hostage by this one file.
				_logger.Warn("The package mappings at '" + path + "' are not valid JSON ("
					+ ex.Message + "). No opening is attributed.");
				return PackageMappingSettings.CreateDefault();
			}
			catch (IOException ex)
			{
				_logger.Warn("The package mappings at '" + path + "' could not be read ("
					+ ex.Message + "). No opening is attributed.");
				return PackageMappingSettings.CreateDefault();
			}
		}

		public void SavePackageMappings(string projectKey, PackageMappingSettings settings)
		{
			if (settings is null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			// Saving is stricter than loading: any validation problem refuses the save.
			IReadOnlyList<string> problems = settings.Validate();

			if (problems.Count > 0)
			{
				throw new ArgumentException(
					"These package mappings cannot be saved:" + Environment.NewLine
					+ string.Join(Environment.NewLine, problems),
					nameof(settings));
			}

			string path = PathFor(projectKey, PackageMappingFileName);

			// Written as one readable document - see WriteAtomically.
			WriteAtomically(path, settings);
			_logger.Info(string.Format(
				"Saved {0} package mapping(s) to '{1}'.",
				settings.Assignments.Count,
				path));
		}

		public bool HasSettings(string projectKey)
		{
			// Only the detection file counts; a project with only other settings files reports no
			// settings.
			return File.Exists(PathFor(projectKey, DetectionFileName));
		}

		public string DescribeLocation(string projectKey)
		{
			// Names the detection file, not the folder; DescribeFolder gives the folder.
			return PathFor(projectKey, DetectionFileName);
		}

		public string DescribeFolder(string projectKey)
		{
			return Path.Combine(_rootDirectory, "projects", ProjectFolderName(projectKey));
		}

		private string PathFor(string projectKey, string fileName)
		{
			return Path.Combine(_rootDirectory, "projects", ProjectFolderName(projectKey), fileName);
		}

		/// <summary>
		/// Writes a JSON document to <paramref name="path"/>.
		/// </summary>
		/// <remarks>
		/// Writes to a temporary file in the same folder first and then swaps it in, so a crash or
		/// a full disk mid-write cannot leave the user with a truncated settings file where a working
		/// one used to be. The temporary file lives beside the target so the final move never
		/// crosses a volume boundary.
		/// </remarks>
		private void WriteAtomically<T>(string path, T value)
		{
			string directory = Path.GetDirectoryName(path);

			if (!string.IsNullOrEmpty(directory))
			{
				Directory.CreateDirectory(directory);
			}

			string json = JsonSerializer.Serialize(value, SerializerOptions);
			// A new GUID per write keeps two concurrent saves of the same file from sharing one
			// temporary file.
			string temporaryPath = path + "." + Guid.NewGuid().ToString("N") + ".tmp";

			// Encoding.UTF8 writes a byte-order mark, unlike the material selection store; reads
			// use Encoding.UTF8, which accepts it.
			File.WriteAllText(temporaryPath, json, Encoding.UTF8);

			try
			{
				if (File.Exists(path))
				{
					// Replace needs an existing target and Move fails if one exists, hence the
					// branch; a file created between the check and the move makes Move throw, and
					// the temporary file is deleted.
					File.Replace(temporaryPath, path, destinationBackupFileName: null);
				}
				else
				{
					File.Move(temporaryPath, path);
				}
			}
			catch (Exception)
			{
				// Cleanup failures are swallowed in TryDelete so that the rethrow keeps the
				// original exception.
				TryDelete(temporaryPath);
				throw;
			}

			_logger.Info("Saved settings to '" + path + "'.");
		}

		private static void TryDelete(string path)
		{
			try
			{
				if (File.Exists(path))
				{
					File.Delete(path);
				}
			}
			catch (IOException)
			{
				// The temporary file is an orphan at worst; leaving it is preferable to
				// masking the original error with a cleanup error.
			}
			catch (UnauthorizedAccessException)
			{
				// Same reasoning as above.
			}
		}

		/// <summary>
		/// Turns a project key into a folder name that is safe on every file system and short enough
		/// to read. The folder keeps the project's name - <c>MY PROJECT.rvt</c> becomes
		/// <c>MY-PROJECT-1a2b3c4d...</c> - together with a hash of the whole key, so two projects with
		/// the same name in different folders still get their own settings.
		/// </summary>
		internal static string ProjectFolderName(string projectKey)
		{
			if (string.IsNullOrWhiteSpace(projectKey))
			{
				throw new ArgumentException("A project key is required.", nameof(projectKey));
			}

			// Only the file name without extension labels the folder; the hash below uses the
			// whole untrimmed key, so "a.rvt" and " a.rvt" get different folders.
			string name = Path.GetFileNameWithoutExtension(projectKey.Trim());

			if (string.IsNullOrWhiteSpace(name))
			{
				name = "project";
			}

			StringBuilder safe = new StringBuilder(name.Length);

			foreach (char c in name)
			{
				// Every character other than a letter, digit, '-' or '_' becomes '-', e.g. "MY
				// PROJECT" gives "MY-PROJECT".
				safe.Append(char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '-');
			}

			string label = safe.ToString().Trim('-');

			// The label is trimmed of '-' before this cut, so a cut label can still end in '-';
			// with the 16-character hash and separator, a folder name is at most 65 characters.
			if (label.Length > 48)
			{
				label = label.Substring(0, 48);
			}
			if (label.Length == 0)
			{
				// A name made only of separators, e.g. "###", trims to empty and falls back to
				// "project".
				label = "project";
			}

			return label + "-" + ShortHash(projectKey);
		}

		private static string ShortHash(string value)
		{
			using (SHA256 sha = SHA256.Create())
			{
				byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(value));
				StringBuilder text = new StringBuilder(16);

				// Eight bytes give 16 lowercase hex characters; the invariant culture keeps the
				// text identical on every machine.
				for (int i = 0; i < 8; i++)
				{
					text.Append(bytes[i].ToString("x2", CultureInfo.InvariantCulture));
				}

				return text.ToString();
			}
		}

		/// <summary>
		/// A one-line account of which models a scope searches, for the log.
		/// </summary>
		private static string Describe(ScanScopeSettings scope)
		{
			// A scope that is not configured searches every model, so its sources are not listed.
			if (!scope.IsConfigured)
			{
				return "no opinion on which models to search, so all of them are";
			}

			List<string> searched = new List<string>();
			int notSearched = 0;

			foreach (ScanSourceScope source in scope.Sources)
			{
				if (source.IsSearched)
				{
					searched.Add(source.DisplayName + " (" + source.Purpose + ")");
				}
				else
				{
					notSearched++;
				}
			}

			// An empty list here means every listed source is excluded, which is logged in
			// capitals because such a scan finds nothing.
			string text = searched.Count == 0
				? "NO model is searched"
				: searched.Count.ToString(CultureInfo.InvariantCulture) + " model(s) searched - " + string.Join(", ", searched);

			return text + (notSearched > 0
				? "; " + notSearched.ToString(CultureInfo.InvariantCulture) + " not searched"
				: string.Empty);
		}

		/// <summary>
		/// A <see cref="ScanScopeSettings"/> as JSON: the coverage as its name, and the sources as a
		/// readable list rather than an array of opaque pairs.
		/// </summary>
		private sealed class ScanScopeDocument
		{
			public ScanCoverage Coverage { get; set; }
			public List<ScanSourceDocument> Sources { get; set; } = new List<ScanSourceDocument>();

			/// <summary>
			/// The opening categories that are part of the scope - see
			/// <see cref="ScanScopeSettings.OpeningCategories"/>.
			/// </summary>
			public List<string> OpeningCategories { get; set; } = new List<string>();

			public List<string> OpeningKeys { get; set; } = new List<string>();

			public static ScanScopeDocument From(ScanScopeSettings scope)
			{
				// Sources are copied as key, name and purpose only; whether each one is searched
				// is not written to the file.
				ScanScopeDocument document = new ScanScopeDocument { Coverage = scope.Coverage };

				foreach (ScanSourceScope source in scope.Sources)
				{
					document.Sources.Add(new ScanSourceDocument
					{
						Key = source.Key,
						DisplayName = source.DisplayName,
						Purpose = source.Purpose
					});
				}

				// Copies are taken so the document does not share lists with the settings it came
				// from.
				document.OpeningCategories = new List<string>(scope.OpeningCategories);
				document.OpeningKeys = new List<string>(scope.OpeningKeys);
				return document;
			}

			/// <summary>
			/// Converts the document back into settings. A document that lists sources but names
			/// none of them reports itself as <paramref name="damaged"/>, so the caller can search
			/// every model rather than none.
			/// </summary>
			public ScanScopeSettings ToSettings(out bool damaged)
			{
				ScanScopeSettings scope = new ScanScopeSettings
				{
					Coverage = Coverage,
					OpeningCategories = new List<string>(OpeningCategories ?? new List<string>()),
					OpeningKeys = new List<string>(OpeningKeys ?? new List<string>())
				};

				int recorded = 0;

				foreach (ScanSourceDocument source in Sources ?? new List<ScanSourceDocument>())
				{
					// Null entries in the sources array are skipped and do not count as sources.
					if (source is null)
					{
						continue;
					}

					if (!string.IsNullOrWhiteSpace(source.DisplayName))
					{
						recorded++;
					}

					scope.Sources.Add(new ScanSourceScope(
						source.Key, source.DisplayName ?? string.Empty, source.Purpose));
				}

				// An empty source list is not damage: it is the unconfigured scope. Only a
				// non-empty list with no names at all is damaged; one named source is enough.
				damaged = scope.Sources.Count > 0 && recorded == 0;
				return scope;
			}
		}

		private sealed class ScanSourceDocument
		{
			public string Key { get; set; }
			public string DisplayName { get; set; }
			public ScanPurpose Purpose { get; set; }
		}
	}
}
