using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Rules;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Rules.Evaluation;

namespace BWICCompliance.Rules.Serialisation
{
    /// <summary>
    /// Turns ruleset JSON into a <see cref="Ruleset"/>, and refuses anything it cannot
    /// be certain it understood.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>Every operator is named or refused.</b> No operator reaches the engine without being
    /// recognised by <see cref="ReadOperator"/>, and an unrecognised one is refused with the
    /// list of names rather than falling through to some default comparison.
    /// </para>
    /// <para>
    /// <b>Missing-data behaviour.</b> <c>onMissing</c> defaults to <c>REVIEW_REQUIRED</c> when
    /// the key is absent; <c>onSystemMissing</c> stays unset when absent. A word that is not a
    /// known behaviour is refused.
    /// </para>
    /// <para>
    /// <b><c>PASS</c> is refused for missing data, at load.</b> "The value is unknown" cannot
    /// be turned into "therefore compliant". Refused rather than defaulted.
    /// </para>
    /// <para>
    /// <b><c>extends</c> pins a version.</b> A reference with no version is refused: a derived
    /// ruleset that did not say which parent it was derived from would change meaning when the
    /// parent was updated, and nothing would announce it.
    /// </para>
    /// </remarks>
    public static class RulesetReader
    {
        /// <summary>
        /// Parses ruleset JSON. A file the reader cannot account for throws
        /// <see cref="RulesetFormatException"/> rather than loading as something it is not;
        /// <see cref="JsonRulesetProvider"/> turns that into "file defective", which is the
        /// safe state.
        /// </summary>
        public static Ruleset Read(string json, string source = "(inline)")
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new RulesetFormatException(source, "The file is empty.");
            }

            JsonDocument document;
            try
            {
                document = JsonDocument.Parse(json, new JsonDocumentOptions
                {
                    CommentHandling = JsonCommentHandling.Skip,
                    AllowTrailingCommas = true
                });
            }
            catch (JsonException caught)
            {
                throw new RulesetFormatException(source, "The file is not valid JSON: " + caught.Message);
            }

            using (document)
            {
                var root = document.RootElement;

                var rulesetId = RequireString(root, "rulesetId", source);
                var version = RequireString(root, "version", source);
                var title = RequireString(root, "title", source);
                var description = OptionalString(root, "description");

                string extendsId = null;
                string extendsVersion = null;
                if (root.TryGetProperty("extends", out var extendsValue) && extendsValue.ValueKind == JsonValueKind.String)
                {
                    // Unvalidated here: JsonRulesetProvider.CheckInheritance checks the parent
                    // once every file has been read.
                    SplitReference(extendsValue.GetString(), source, out extendsId, out extendsVersion);
                }

                var settings = ReadSettings(root, source);
                var requiredData = ReadRequiredData(root, source);
                var criteria = ReadCriteria(root, source);

                if (criteria.Count == 0)
                {
                    // A ruleset with no criteria would pass everything it was given.
                    throw new RulesetFormatException(source, "A ruleset with no criteria would pass everything it was given.");
                }

                return new Ruleset(rulesetId, version, title, settings, requiredData, criteria,
                    description, extendsId, extendsVersion);
            }
        }

        private static RulesetSettings ReadSettings(JsonElement root, string source)
        {
            if (!root.TryGetProperty("settings", out var settings) || settings.ValueKind != JsonValueKind.Object)
            {
                return RulesetSettings.Default;
            }

            var tolerance = 0.5;
            if (settings.TryGetProperty("lengthToleranceMm", out var tolerances))
            {
                if (tolerances.ValueKind != JsonValueKind.Number)
                {
                    throw new RulesetFormatException(source, "'lengthToleranceMm' must be a number.");
                }

                tolerance = tolerances.GetDouble();
            }

            // Defaulted, never refused. These are engine-level settings, not per-criterion data:
            // a file predating one of them must keep loading, so a missing one takes its default
            // rather than failing the project. An explicit value that is not one of the
            // enumeration's members still refuses, exactly as for the criteria themselves.
            var confidence = ReadEnum(settings, "minimumConfidenceForAutomaticMatch", ParseConfidence.Exact, source);
            var unbounded = ReadEnum(settings, "unboundedDirectionPolicy", UnboundedDirectionPolicy.ReviewRequired, source);
            var multiService = ReadEnum(settings, "multiServiceOpeningPolicy", MultiServicePolicy.Diagnostic, source);
            var geometry = ReadEnum(settings, "unprovenGeometryPolicy", UnprovenGeometryPolicy.ReviewRequired, source);

            try
            {
                return new RulesetSettings(
                    tolerance,
                    confidence,
                    unbounded,
                    multiService,
                    geometry);
            }
            catch (ArgumentOutOfRangeException problem)
            {
                throw new RulesetFormatException(source, problem.Message);
            }
        }

        private static IReadOnlyList<RequiredDatum> ReadRequiredData(JsonElement root, string source)
        {
            var result = new List<RequiredDatum>();
            if (!root.TryGetProperty("requiredData", out var data) || data.ValueKind != JsonValueKind.Array)
            {
                return result;
            }

            foreach (var entry in data.EnumerateArray())
            {
                var field = RequireString(entry, "field", source);
                if (!ValuePaths.IsKnownModelPath(field))
                {
                    throw new RulesetFormatException(source, "'" + field + "' is not a value this engine can read from a model. "
                                                           + Suggest(ValuePaths.KnownModelPaths));
                }

                result.Add(new RequiredDatum(
                    field,
                    ReadMissingBehaviour(entry, source),
                    ReadAppliesWhen(entry, "Required datum '" + field + "'", source)));
            }

            return result;
        }

        /// <summary>
        /// Reads an optional <c>appliesWhen</c> object. When present, its <c>modelPath</c> and
        /// <c>equals</c> are required text and the path must be one the engine can read.
        /// </summary>
        private static AppliesWhen ReadAppliesWhen(JsonElement entry, string subject, string source)
        {
            if (!entry.TryGetProperty("appliesWhen", out var condition) || condition.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            var path = RequireString(condition, "modelPath", source);
            if (!ValuePaths.IsKnownModelPath(path))
            {
                throw new RulesetFormatException(source, subject + ": appliesWhen names '" + path + "', which this engine cannot read from a model. "
                                                       + Suggest(ValuePaths.KnownModelPaths));
            }

            return new AppliesWhen(path, RequireString(condition, "equals", source), OptionalString(condition, "because"));
        }

        private static IReadOnlyList<Criterion> ReadCriteria(JsonElement root, string source)
        {
            var result = new List<Criterion>();
            var seen = new HashSet<string>(StringComparer.Ordinal);

            if (!root.TryGetProperty("criteria", out var criteria) || criteria.ValueKind != JsonValueKind.Array)
            {
                throw new RulesetFormatException(source, "The ruleset has no 'criteria' array.");
            }

            foreach (var entry in criteria.EnumerateArray())
            {
                var id = RequireString(entry, "id", source);
                if (!seen.Add(id))
                {
                    throw new RulesetFormatException(source, "'" + id + "' appears more than once.");
                }

                var label = RequireString(entry, "label", source);
                var modelPath = RequireString(entry, "modelPath", source);
                var systemPath = RequireString(entry, "systemPath", source);

                if (!ValuePaths.IsKnownModelPath(modelPath))
                {
                    throw new RulesetFormatException(source, "Criterion '" + id + "': '" + modelPath
                                                           + "' is not a value this engine can read from a model. "
                                                           + Suggest(ValuePaths.KnownModelPaths));
                }

                if (!ValuePaths.IsKnownSystemPath(systemPath))
                {
                    throw new RulesetFormatException(source, "Criterion '" + id + "': '" + systemPath
                                                           + "' is not a value this engine can read from a tested system. "
                                                           + Suggest(ValuePaths.KnownSystemPaths));
                }

                var op = ReadOperator(entry, id, source);
                var onMissing = ReadMissingBehaviour(entry, source);
                // Absent stays unset rather than taking onMissing's value.
                var onSystemMissing = ReadMissingBehaviour(entry, "onSystemMissing", source);

                result.Add(new Criterion(
                    id,
                    label,
                    modelPath,
                    systemPath,
                    op,
                    onMissing,
                    onSystemMissing,
                    OptionalString(entry, "failMessage"),
                    appliesWhen: ReadAppliesWhen(entry, "Criterion '" + id + "'", source),
                    unit: OptionalString(entry, "unit"),
                    reasonCode: OptionalString(entry, "reasonCode"),
                    // Absent means false.
                    omitWhenNotApplicable: OptionalBool(entry, "omitWhenNotApplicable")));
            }

            return result;
        }

        /// <summary>
        /// Maps the ruleset operator name onto the enum. Every name is either recognised or
        /// refused, and there is no fall-through to a default behaviour.
        /// </summary>
        private static CriterionOperator ReadOperator(JsonElement entry, string criterionId, string source)
        {
            var name = RequireString(entry, "operator", source);

            switch (name.Trim().ToUpperInvariant())
            {
                case "MINIMUM":
                {
                    return CriterionOperator.Minimum;
                }

                case "MAXIMUM":
                {
                    return CriterionOperator.Maximum;
                }

                case "RANGE":
                {
                    return CriterionOperator.Range;
                }

                case "EXACT":
                {
                    return CriterionOperator.Exact;
                }

                case "ENUMERATION":
                {
                    return CriterionOperator.Enumeration;
                }

                case "TAXONOMY":
                {
                    return CriterionOperator.Taxonomy;
                }

                case "ENUMERATION_ORDERED":
                {
                    return CriterionOperator.EnumerationOrdered;
                }

                case "BOOLEAN":
                {
                    return CriterionOperator.Boolean;
                }

                case "DEPENDENCY":
                {
                    return CriterionOperator.Dependency;
                }

                case "FIRE_RATING_SATISFIES":
                {
                    return CriterionOperator.FireRatingSatisfies;
                }

                default:
                {
                    throw new RulesetFormatException(source, "Criterion '" + criterionId + "': '" + name
                        + "' is not an operator this engine implements. Available: MINIMUM, MAXIMUM, RANGE, EXACT, "
                        + "ENUMERATION, TAXONOMY, ENUMERATION_ORDERED, BOOLEAN, DEPENDENCY, FIRE_RATING_SATISFIES.");
                }
            }
        }

        /// <summary>
        /// Reads <c>onMissing</c>, defaulting to <c>ReviewRequired</c> when it is absent.
        /// <c>PASS</c> is refused: unknown is not compliant.
        /// </summary>
        private static MissingBehaviour ReadMissingBehaviour(JsonElement entry, string source)
        {
            return ReadMissingBehaviour(entry, "onMissing", source) ?? MissingBehaviour.ReviewRequired;
        }

        /// <summary>
        /// The optional form of <see cref="ReadMissingBehaviour(JsonElement,string)"/>: an absent
        /// property is <c>null</c> (the caller picks the default), a present one is parsed — so
        /// <c>onSystemMissing</c> does not default to the same value as <c>onMissing</c>.
        /// </summary>
        private static MissingBehaviour? ReadMissingBehaviour(JsonElement entry, string property, string source)
        {
            if (!entry.TryGetProperty(property, out var value) || value.ValueKind != JsonValueKind.String)
            {
                return null;
            }

            var name = value.GetString().Trim().ToUpperInvariant();
            switch (name)
            {
                case "INSUFFICIENT_DATA":
                {
                    return MissingBehaviour.InsufficientData;
                }

                case "REVIEW_REQUIRED":
                {
                    return MissingBehaviour.ReviewRequired;
                }

                case "FAIL":
                {
                    return MissingBehaviour.Fail;
                }

                case "SKIP":
                {
                    return MissingBehaviour.Skip;
                }

                case "PASS":
                case "COMPLIANT":
                case "OK":
                {
                    throw new RulesetFormatException(source, "'" + property + "' cannot be PASS. "
                        + "A value nobody recorded is not a value that satisfies a documented limit, and brief §28 forbids "
                        + "defaulting to compliant. Use INSUFFICIENT_DATA, REVIEW_REQUIRED, FAIL or SKIP.");
                }

                default:
                {
                    throw new RulesetFormatException(source, "'" + name + "' is not a missing-data behaviour. "
                                                           + "Use INSUFFICIENT_DATA, REVIEW_REQUIRED, FAIL or SKIP.");
                }
            }
        }

        /// <summary>Case- and underscore-insensitive match against the enum's member names.</summary>
        private static TEnum ReadEnum<TEnum>(JsonElement parent, string name, TEnum fallback, string source) where TEnum : struct, Enum
        {
            if (!parent.TryGetProperty(name, out var value) || value.ValueKind != JsonValueKind.String)
            {
                return fallback;
            }

            var wanted = value.GetString().Replace("_", string.Empty).Trim();

            foreach (var candidate in Enum.GetNames(typeof(TEnum)))
            {
                if (string.Equals(candidate, wanted, StringComparison.OrdinalIgnoreCase))
                {
                    return (TEnum)Enum.Parse(typeof(TEnum), candidate);
                }
            }

            throw new RulesetFormatException(source, "'" + value.GetString() + "' is not a valid value for '" + name
                                                     + "'. Available: " + string.Join(", ", Enum.GetNames(typeof(TEnum))) + ".");
        }

        /// <summary>A version is mandatory on the reference, for the reason in the class note.</summary>
        private static void SplitReference(string reference, string source, out string id, out string version)
        {
            int at = reference.IndexOf('@');
            if (at <= 0 || at == reference.Length - 1)
            {
                throw new RulesetFormatException(source, "'extends' must name a ruleset and a version, as in 'bwic-default@1.0.0'. "
                                                       + "Found '" + reference + "'. A derived ruleset that did not pin a version would "
                                                       + "change meaning when the parent was updated.");
            }

            id = reference.Substring(0, at);
            version = reference.Substring(at + 1);
        }

        private static string RequireString(JsonElement parent, string name, string source)
        {
            if (!parent.TryGetProperty(name, out var value) || value.ValueKind != JsonValueKind.String || string.IsNullOrWhiteSpace(value.GetString()))
            {
                throw new RulesetFormatException(source, "'" + name + "' is required and must be text.");
            }

            return value.GetString().Trim();
        }

        /// <summary>
        /// An optional boolean, absent meaning <c>false</c>. Only an actual JSON <c>true</c>
        /// reads as true, so <c>"omitWhenNotApplicable": "yes"</c> is not silently promoted.
        /// </summary>
        private static bool OptionalBool(JsonElement entry, string property)
        {
            return entry.TryGetProperty(property, out var value)
                   && value.ValueKind == JsonValueKind.True;
        }

        private static string OptionalString(JsonElement parent, string name)
        {
            if (!parent.TryGetProperty(name, out var value) || value.ValueKind != JsonValueKind.String || string.IsNullOrWhiteSpace(value.GetString()))
            {
                return null;
            }

            return value.GetString().Trim();
        }

        /// <summary>
        /// Lists a handful of valid paths for the error message, because "that is not a
        /// path" with no indication of what is would leave the file author no way forward.
        /// </summary>
        private static string Suggest(IReadOnlyCollection<string> known)
        {
            var names = new List<string>();
            int shown = 0;
            foreach (var name in known)
            {
                names.Add(name);
                if (++shown == 8)
                {
                    break;
                }
            }

            return "Known paths include: " + string.Join(", ", names)
                + (known.Count > names.Count ? " (and " + (known.Count - names.Count) + " more)." : ".");
        }

    }
}
