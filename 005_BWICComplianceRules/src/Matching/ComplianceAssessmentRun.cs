using System;
using System.Collections.Generic;
using System.Text;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Rules;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Rules.Advice;
using BWICCompliance.Rules.Evaluation;

namespace BWICCompliance.Rules.Matching
{
    /// <summary>
    /// Assesses every opening of a run against a tested-system library using one rule engine and library
    /// index, re-using the outcome of identical configurations within the run.
    /// </summary>
    /// <remarks>
    /// This is the run-time counterpart to <see cref="ComplianceRuleEngine"/>. Many openings in a held
    /// schedule share the values a ruleset reads, so <see cref="ComplianceRuleEngine.Assess"/> is run once
    /// per distinct configuration rather than once per opening, and its outcome is re-used for the rest.
    ///
    /// The cache is keyed by configuration and ruleset, not by opening. The shared result is retargeted
    /// onto each opening by identifier. Keying on the opening would have kept every opening distinct,
    /// and no outcome would ever have been re-used.
    /// </remarks>
    public sealed class ComplianceAssessmentRun
    {
        private readonly ComplianceRuleEngine _engine;
        private readonly RouteToComplianceEngine _advice;
        private readonly IAppLogger _logger;

        /// <summary>Creates the run from the engine it reuses and the advisor that surfaces near misses.</summary>
        public ComplianceAssessmentRun(
            ComplianceRuleEngine engine,
            RouteToComplianceEngine advice,
            IAppLogger logger)
        {
            _engine = engine ?? throw new ArgumentNullException(nameof(engine));
            _advice = advice ?? throw new ArgumentNullException(nameof(advice));
            _logger = logger?.ForScope(nameof(ComplianceAssessmentRun))
                      ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Assesses every configuration against the library, pairing each with its result and advice.
        /// </summary>
        /// <param name="configurations">
        /// The openings to assess, in held order.
        /// </param>
        /// <param name="library">The approved library, built once by the caller from its tested systems.</param>
        /// <param name="ruleset">The ruleset every result is assessed against.</param>
        /// <param name="policy">
        /// Who is asking, and whether this project limits which systems may be used. Null is the
        /// unconstrained default.
        /// </param>
        /// <param name="versions">The program and rule-set versions to stamp on each result.</param>
        /// <param name="progress">
        /// Where assessment progress is reported, when the caller supplies a reporter. The report is
        /// opened for the whole run and one unit is advanced per opening.
        /// </param>
        public ComplianceRunResult Run(
            IReadOnlyList<OpeningConfiguration> configurations,
            IReadOnlyList<BWICCompliance.Core.Model.Library.TestedSystem> library,
            Ruleset ruleset,
            AssessmentPolicy? policy = null,
            VersionStamp? versions = null,
            IProgressReporter? progress = null)
        {
            if (configurations is null) throw new ArgumentNullException(nameof(configurations));
            if (library is null) throw new ArgumentNullException(nameof(library));
            if (ruleset is null) throw new ArgumentNullException(nameof(ruleset));

            progress?.BeginStage("Assessing openings", configurations.Count);

            var index = new LibraryIndex(library);
            var assessments = new List<OpeningAssessment>(configurations.Count);
            var byKey = new Dictionary<string, AssessmentOutcome>(StringComparer.Ordinal);
            var reused = 0;

            for (var i = 0; i < configurations.Count; i++)
            {
                var configuration = configurations[i];
                var context = new PenetrationAssessmentContext(configuration, policy);
                // The key holds every criterion path's value for the opening and each occupier, so
                // two openings share an outcome only when the ruleset cannot tell them apart.
                var key = ConfigurationKey.For(context, ruleset);

                // Only the first opening with a given key runs the engine; later ones take its
                // stored outcome, so the engine is called once per distinct key.
                if (!byKey.TryGetValue(key, out var outcome))
                {
                    // The full library is passed alongside the index because the engine narrows
                    // through the index when one is given.
                    outcome = _engine.Assess(context, library, ruleset, index);
                    byKey[key] = outcome;
                }
                else
                {
                    reused++;
                }

                // Versions are stamped after the cache lookup, so the stored outcome stays
                // unstamped and one stamp is applied to every opening alike.
                var result = versions is null ? outcome.Result : outcome.Result.WithVersions(versions);
                // Retargeting must follow the lookup: a re-used result still carries the identity
                // of the opening that first produced it.
                result = Retarget(result, context.OpeningId);
                assessments.Add(new OpeningAssessment(
                    configuration,
                    result,
                    outcome.Match,
                    _advice.Advise(result, outcome.Match, outcome.Completeness)));

                // One unit per opening, matching the total given to BeginStage, so a run of 10
                // openings advances 10 times whether or not outcomes were re-used.
                progress?.Advance(1, context.OpeningId);
            }

            // The stage is closed with a zero duration; no elapsed time is measured here.
            progress?.EndStage(TimeSpan.Zero);

            _logger.Info(
                $"Assessed {configurations.Count} opening(s) against {library.Count} system(s) " +
                $"using {ruleset.Reference}. {reused} identical configuration(s) reused.");

            // The reused count is openings minus distinct keys: 10 openings with 3 distinct
            // configurations report 7.
            return new ComplianceRunResult(assessments, ruleset, versions, reused);
        }

        /// <summary>
        /// Gives the shared configuration's assessment the identity of a specific opening.
        /// </summary>
        private static ComplianceResult Retarget(ComplianceResult result, string openingId)
        {
            return result.ForOpening(openingId);
        }

    }

    /// <summary>
    /// The identity of a configuration for assessment purposes: the values the ruleset's criteria read,
    /// for the opening and for each of its occupying penetrations.
    /// </summary>
    /// <remarks>
    /// The paths keyed on are those named by each criterion's <see cref="Criterion.ModelPath"/>, so two
    /// configurations that differ in any value a criterion reads are assessed separately.
    /// </remarks>
    internal static class ConfigurationKey
    {
        /// <summary>Builds the deterministic key for a context and a ruleset.</summary>
        public static string For(PenetrationAssessmentContext context, Ruleset ruleset)
        {
            if (context is null) throw new ArgumentNullException(nameof(context));
            if (ruleset is null) throw new ArgumentNullException(nameof(ruleset));

            var paths = new List<string>();
            // A path read by several criteria is keyed once; duplicates would only lengthen the
            // key.
            foreach (var criterion in ruleset.Criteria)
            {
                if (!paths.Contains(criterion.ModelPath))
                {
                    paths.Add(criterion.ModelPath);
                }
            }

            // Sorting makes the key independent of the order criteria are listed in, so reordering
            // a ruleset does not split the cache.
            paths.Sort(StringComparer.Ordinal);

            var text = new StringBuilder(320);
            // The opening itself is keyed first with no penetration, ahead of any occupier.
            Append(text, context, null, paths);

            var occupying = new List<string>(context.Configuration.OccupyingPenetrations.Count);
            foreach (var penetration in context.Configuration.OccupyingPenetrations)
            {
                var occupant = new StringBuilder(160);
                Append(occupant, context, penetration, paths);
                occupying.Add(occupant.ToString());
            }

            // Occupiers are sorted so two openings holding the same penetrations in a different
            // order produce the same key.
            occupying.Sort(StringComparer.Ordinal);
            foreach (var occupant in occupying)
            {
                // With no occupiers the key is the opening segment alone.
                text.Append("||").Append(occupant);
            }

            return text.ToString();
        }

        private static void Append(
            StringBuilder text,
            PenetrationAssessmentContext context,
            Penetration? penetration,
            IReadOnlyList<string> paths)
        {
            var subject = new ModelSubject(context, penetration);
            foreach (var path in paths)
            {
                text.Append(path).Append('=');
                try
                {
                    text.Append(ValuePaths.ResolveModel(path, subject).Display);
                }
                catch (KeyNotFoundException)
                {
                    // A path the grammar does not recognise is keyed as unknown rather than thrown from here.
                    text.Append("<unknown path>");
                }

                // Each value ends with a separator so adjacent path and value pairs cannot run
                // together.
                text.Append('|');
            }
        }

        private static string Number(double? value)
        {
            return value.HasValue ? value.Value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) : "-";
        }
    }
}
