using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Finds the BWIC openings of a project's model: reads its detection settings, collects the
    /// candidate elements through the model's adapter, and has the rule engine decide which of them
    /// are openings.
    /// </summary>
    /// <remarks>
    /// The deciding is <see cref="BwicOpeningDetector"/>'s, which knows nothing of Revit; this only
    /// orders the steps and gathers what the report needs to explain the answer, so a model whose
    /// names match no rule does not look like a model with no openings.
    /// </remarks>
    public sealed class BwicDetectionService
    {
        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        private readonly ICandidateElementProvider _candidates;
        private readonly IProjectSettingsStore _settings;
        private readonly IAppLogger _logger;

        public BwicDetectionService(
            ICandidateElementProvider candidates,
            IProjectSettingsStore settings,
            IAppLogger logger)
        {
            _candidates = candidates ?? throw new ArgumentNullException(nameof(candidates));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _logger = logger?.ForScope(nameof(BwicDetectionService)) ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Detects the openings under <paramref name="scope"/>. Throws before the model is touched
        /// when the project key is blank or the detection settings fail validation. A null progress
        /// reporter is replaced by the null instance, and a null scope is loaded from the project's
        /// settings.
        /// </summary>
        public async Task<BwicDetectionResult> DetectAsync(
            string projectKey,
            IProgressReporter? progress,
            ScanScopeSettings? scope = null,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(projectKey))
            {
                throw new ArgumentException("A project key is required.", nameof(projectKey));
            }

            progress ??= NullProgressReporter.Instance;

            BwicDetectionSettings settings = _settings.LoadDetectionSettings(projectKey);
            // Every problem is listed at once, so the file can be fixed in one pass.
            IReadOnlyList<string> problems = settings.Validate();
            if (problems.Count > 0)
            {
                throw new InvalidOperationException(
                    "The detection settings are not usable:" + Environment.NewLine + string.Join(Environment.NewLine, problems));
            }

            scope ??= _settings.LoadScanScope(projectKey);

            var stopwatch = Stopwatch.StartNew();

            progress.BeginStage("Collecting candidate openings");
            IReadOnlyList<CandidateElement> candidates =
                await _candidates.CollectAsync(settings, scope, progress, cancellationToken).ConfigureAwait(false);
            progress.EndStage(stopwatch.Elapsed);

            cancellationToken.ThrowIfCancellationRequested();

            progress.BeginStage("Detecting BWIC openings", candidates.Count);
            var detector = new BwicOpeningDetector(settings);
            var factory = new BwicOpeningFactory(settings);
            DetectionReport report = detector.Detect(candidates);

            var openings = new List<BwicOpening>(report.OpeningCount);
            int markedByElementId = 0;
            int withoutDimensions = 0;
            // Marks compare without regard to case, because a schedule's reader takes "W01" and "w01"
            // for the same identifier.
            var markCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var markOrder = new List<string>();

            foreach (DetectedCandidate detected in report.Openings)
            {
                BwicOpening opening = factory.Create(detected.Candidate, detected.Decision);
                openings.Add(opening);

                // The factory falls back to the element id when no mark parameter answers, and an id
                // is what the mark then reads as.
                if (string.Equals(opening.OpeningMark, detected.Candidate.Ref.Id.ToString(Culture), StringComparison.Ordinal))
                {
                    markedByElementId++;
                }

                if (!HasUsableDimensions(opening))
                {
                    withoutDimensions++;
                }

                // A blank mark identifies nothing, so it is not counted as a duplicate.
                string mark = opening.OpeningMark;
                if (!string.IsNullOrWhiteSpace(mark))
                {
                    if (markCounts.TryGetValue(mark, out int seen))
                    {
                        markCounts[mark] = seen + 1;
                    }
                    else
                    {
                        markCounts[mark] = 1;
                        markOrder.Add(mark);
                    }
                }
            }

            progress.Advance(candidates.Count);

            var duplicates = new List<string>();
            foreach (string mark in markOrder)
            {
                if (markCounts[mark] > 1)
                {
                    duplicates.Add(mark);
                }
            }

            var summaries = new List<DetectionRuleSummary>(settings.Rules.Count);
            for (int i = 0; i < settings.Rules.Count; i++)
            {
                DetectionRule rule = settings.Rules[i];
                // The report's counts ignore the case of rule ids, as the detector keys them.
                int found = rule.Id != null && report.CountsByRule.TryGetValue(rule.Id, out int n) ? n : 0;
                summaries.Add(new DetectionRuleSummary(i + 1, rule.Id, rule.Enabled, DetectionRuleDescriber.Describe(rule), found));
            }

            stopwatch.Stop();
            progress.EndStage(stopwatch.Elapsed);

            var result = new BwicDetectionResult(
                report.CandidatesConsidered,
                openings,
                summaries,
                report.RejectionsByReason,
                settings.ManuallyIncluded.Count,
                settings.ManuallyExcluded.Count,
                DetectionRuleDescriber.DescribeExclusions(settings.ExcludeNamePatterns),
                markedByElementId,
                withoutDimensions,
                duplicates,
                _settings.DescribeLocation(projectKey),
                stopwatch.Elapsed);

            _logger.Info(
                $"Detected {result.OpeningCount.ToString(Culture)} opening(s) among {result.CandidatesConsidered.ToString(Culture)} candidate(s) " +
                $"in {result.Elapsed.TotalSeconds.ToString("0.00", Culture)} s.");

            if (result.HasDataQualityWarnings)
            {
                _logger.Info(
                    $"{markedByElementId.ToString(Culture)} opening(s) marked by element id, " +
                    $"{withoutDimensions.ToString(Culture)} without usable dimensions, " +
                    $"{duplicates.Count.ToString(Culture)} mark(s) used more than once" +
                    (duplicates.Count == 0 ? "." : ": " + string.Join(", ", duplicates) + "."));
            }

            return result;
        }

        /// <summary>A diameter, or a width and a height: what an opening needs to be assessed.</summary>
        private static bool HasUsableDimensions(BwicOpening opening)
        {
            return opening.Diameter.HasValue || (opening.Width.HasValue && opening.Height.HasValue);
        }
    }
}
