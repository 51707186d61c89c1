/*
 * Saves and loads a MaterialSelectionFile as JSON at a path the caller supplies, logging each save
 * and load through a logger scoped to this store. Write overwrites the file as UTF-8 without a
 * byte-order mark, while Read returns null rather than throwing when the path is blank or missing,
 * the JSON is null, or the file cannot be parsed or opened.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Database.Settings
{
	/// <summary>
	/// Persists <see cref="MaterialSelectionFile"/> documents as JSON.
	/// The store never decides where a file lives: the caller picks the path
	/// and hands it over.
	/// </summary>
	public sealed class JsonMaterialSelectionStore : IMaterialSelectionStore
	{
		/// <summary>
		/// Camel-case names are written but matched case-insensitively on read, and enums are
		/// stored as names, so a hand-edited file with comments or trailing commas still loads.
		/// </summary>
		private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
		{
			WriteIndented = true,
			PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
			PropertyNameCaseInsensitive = true,
			Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() },
			ReadCommentHandling = JsonCommentHandling.Skip,
			AllowTrailingCommas = true
		};

		private readonly IAppLogger _logger;

		public JsonMaterialSelectionStore(IAppLogger logger)
		{
			// A null logger, or one whose ForScope returns null, ends up as null here, and both
			// are rejected below.
			IAppLogger scoped = logger?.ForScope(nameof(JsonMaterialSelectionStore));

			if (scoped is null)
			{
				throw new ArgumentNullException(nameof(logger));
			}

			_logger = scoped;
		}

		public void Write(string path, MaterialSelectionFile selection)
		{
			if (string.IsNullOrWhiteSpace(path))
			{
				throw new ArgumentException("A path is required.", nameof(path));
			}
			if (selection is null)
			{
				throw new ArgumentNullException(nameof(selection));
			}

			string json = JsonSerializer.Serialize(selection, Options);
			File.WriteAllText(path, json, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
			_logger.Info("Saved " + selection.Entries.Count + " material answer(s) to '" + path + "'.");
		}

		public MaterialSelectionFile Read(string path)
		{
			// A missing file is the ordinary "nothing saved yet" case, not an error.
			if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
			{
				return null;
			}

			try
			{
				string json = File.ReadAllText(path);
				MaterialSelectionFile file = JsonSerializer.Deserialize<MaterialSelectionFile>(json, Options);

				if (file is null)
				{
					return null;
				}

				_logger.Info("Read " + file.Entries.Count + " material answer(s) from '" + path + "'.");
				return file;
			}
			catch (JsonException ex)
			{
				// Only JSON and I/O failures become null; other exceptions, such as
				// UnauthorizedAccessException, reach the caller.
				_logger.Warn("'" + path + "' could not be read as a saved selection: " + ex.Message);
				return null;
			}
			catch (IOException ex)
			{
				_logger.Warn("'" + path + "' could not be opened: " + ex.Message);
				return null;
			}
		}
	}
}
