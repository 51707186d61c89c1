using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Rules;
using BWICCompliance.Core.Ports.Rules;
using BWICCompliance.Rules.Advice;
using BWICCompliance.Rules.Evaluation;

namespace BWICCompliance.Rules.Matching
{
    /// <summary>
    /// Assesses an opening against the submitted ruleset and produces the opening-level compliance result.
    /// </summary>
    public sealed class ComplianceRuleEngine : IComplianceRuleEngine
    {
        /// <inheritdoc/>
        public ComplianceResult Evaluate(
            PenetrationAssessmentContext context,
            IReadOnlyList<TestedSystem> candidates,
            Ruleset ruleset)
        {
            return Assess(context, candidates, ruleset).Result;
        }

        /// <summary>
        /// Assesses an opening and keeps the candidate match that was made.
        /// </summary>
        public AssessmentOutcome Assess(
            PenetrationAssessmentContext context,
            IReadOnlyList<TestedSystem> candidates,
            Ruleset ruleset,
            LibraryIndex? index = null)
        {
            if (context is null) throw new ArgumentNullException(nameof(context));
            if (candidates is null) throw new ArgumentNullException(nameof(candidates));
            if (ruleset is null) throw new ArgumentNullException(nameof(ruleset));

            var completeness = DataCompletenessGate.Evaluate(context, ruleset);
            // Insufficient data stops the assessment before any system is matched or filtered, so
            // the outcome records no candidates, no exclusions and zero considered.
            if (!completeness.IsSufficientForMatching)
            {
                return new AssessmentOutcome(
                    ResultClassifier.Classify(
                        context,
                        completeness,
                        match: null,
                        Array.Empty<CheckOutcome>(),
                        ruleset.Settings,
                        consideredCandidateCount: 0),
                    new MatchOutcome(null, Array.Empty<CandidateMatch>(), 0),
                    completeness);
            }

            // Ahead of evaluation rather than after it, so that a system withheld by the project's
            // approach never takes part in the match. The filter sees every system the narrowing
            // returned and leaves the order they are in alone.
            var permitted = new List<TestedSystem>();
            var excluded = new List<ExcludedCandidate>();
            // Exclusion is decided per system in the narrowed order, so permitted systems keep
            // that order for the matcher.
            foreach (var system in Narrow(context, candidates, index))
            {
                var reason = Excluded(system, context.Policy, out var code);
                if (reason is null)
                {
                    permitted.Add(system);
                }
                else
                {
                    // An excluded system is kept with its code and reason, so the outcome can show
                    // why it was not offered.
                    excluded.Add(new ExcludedCandidate(system, code!, reason));
                }
            }

            var match = TestedSystemMatcher.Match(context, permitted, ruleset);

            // The match knows how many systems it examined, which may be just the ones that narrowing
            // returned; reporting the whole library instead would overstate how much of it was weighed.
            match = new MatchOutcome(match.Best, match.Candidates, match.ConsideredCount, excluded);

            // When no system satisfies the opening, the first candidate's checks decide the
            // result, so a failure is reported against the nearest system rather than with no
            // checks.
            var deciding = match.Best ?? First(match.Candidates);
            var checks = deciding?.Checks ?? Array.Empty<CheckOutcome>();

            return new AssessmentOutcome(
                ResultClassifier.Classify(
                    context, completeness, match.Best?.System, checks, ruleset.Settings, match.ConsideredCount),
                match,
                completeness);
        }

        /// <summary>
        /// Narrows the candidates by service type, when an index was supplied.
        /// </summary>
        private static IReadOnlyList<TestedSystem> Narrow(
            PenetrationAssessmentContext context,
            IReadOnlyList<TestedSystem> candidates,
            LibraryIndex? index)
        {
            return index is not null ? index.CandidatesFor(context) : candidates;
        }

        /// <summary>
        /// Why a system is withheld by the project's approach, or null when it is not.
        /// </summary>
        private static string? Excluded(
            TestedSystem system, AssessmentPolicy policy, out string code)
        {
            // The code is empty whenever the method returns null.
            code = string.Empty;

            // An approved-only policy with an empty approved list restricts nothing; every
            // manufacturer passes.
            if (policy.RestrictToApprovedOnly
                && policy.ApprovedManufacturerIds.Count > 0)
            {
                var approved = false;
                foreach (var id in policy.ApprovedManufacturerIds)
                {
                    // Manufacturer identifiers are compared ignoring case.
                    if (string.Equals(id, system.ManufacturerId, StringComparison.OrdinalIgnoreCase))
                    {
                        approved = true;
                        break;
                    }
                }

                if (!approved)
                {
                    code = FailureCauses.ManufacturerNotApproved;
                    return "The manufacturer is not on this project's approved list.";
                }
            }

            if (policy.MinimumEvidenceBasis is { } minimum)
            {
                // A larger evidence basis value is treated as weaker evidence, so a system is
                // withheld when its value exceeds the minimum's.
                if ((int)system.EvidenceBasis > (int)minimum)
                {
                    code = FailureCauses.InsufficientEvidence;
                    return $"Its evidence is {system.EvidenceBasis}, below this project's minimum of " +
                           $"{minimum}.";
                }
            }

            return null;
        }

        private static CandidateMatch? First(IReadOnlyList<CandidateMatch> candidates)
        {
            return candidates.Count > 0 ? candidates[0] : null;
        }
    }

    /// <summary>
    /// The outcome of assessing one opening, together with the candidate match that produced it.
    /// The match is what allows a compliance result to be presented with the system that supports it.
    /// </summary>
    public sealed class AssessmentOutcome
    {
        /// <summary>
        /// Creates an assessment outcome.
        /// </summary>
        public AssessmentOutcome(
            ComplianceResult result, MatchOutcome match, DataCompleteness completeness)
        {
            Result = result ?? throw new ArgumentNullException(nameof(result));
            Match = match ?? throw new ArgumentNullException(nameof(match));
            Completeness = completeness ?? throw new ArgumentNullException(nameof(completeness));
        }

        /// <summary>The opening-level assessment result.</summary>
        public ComplianceResult Result { get; }

        /// <summary>The candidate systems that were considered for the opening.</summary>
        public MatchOutcome Match { get; }

        /// <summary>Directly supplied data versus missing, excluded and derived data.</summary>
        public DataCompleteness Completeness { get; }
    }

    /// <summary>
    /// An approved library indexed by service type, so that an opening is matched against the
    /// systems tested for its service rather than against the whole library.
    /// </summary>
    /// <remarks>
    /// Matching evaluates the rule set against every candidate, and a schedule repeats a small number
    /// of service types across many openings. Indexing does not change how candidates are matched,
    /// only which candidates are offered, and they keep their original order.
    ///
    /// A system that declares no service type, or an unknown one, is always considered, because no
    /// statement about it can be made without running the rules.
    /// </remarks>
    public sealed class LibraryIndex
    {
        private readonly IReadOnlyList<TestedSystem> _all;
        private readonly Dictionary<string, List<TestedSystem>> _byServiceType;
        private readonly List<TestedSystem> _unclassified;

        /// <summary>Indexes the systems under their declared service types.</summary>
        public LibraryIndex(IReadOnlyList<TestedSystem> systems)
        {
            _all = systems ?? throw new ArgumentNullException(nameof(systems));
            _byServiceType = new Dictionary<string, List<TestedSystem>>(StringComparer.Ordinal);
            _unclassified = new List<TestedSystem>();

            foreach (var system in _all)
            {
                // A system with no service specs is offered to every opening, since no type can
                // rule it out.
                if (system.ServiceSpecs.Count == 0)
                {
                    _unclassified.Add(system);
                    continue;
                }

                bool any = false;
                foreach(var spec in system.ServiceSpecs)
                {
                    // A single unknown spec makes the whole system unclassified, even if its other
                    // specs are known.
                    if(spec.ServiceType == Core.Model.Values.ServiceType.Unknown)
                    {
                        any = true;
                        break;
                    }
                }

                if (any)
                {
                    _unclassified.Add(system);
                    continue;
                }

                // Each system is added at most once per type, even when several specs declare the
                // same type.
                var keys = new HashSet<string>(StringComparer.Ordinal);
                foreach(var spec in system.ServiceSpecs)
                {
                    var key = spec.ServiceType.ToString();
                    if(keys.Add(key))
                    {
                        if(!_byServiceType.TryGetValue(key, out var bucket))
                        {
                            bucket = new List<TestedSystem>();
                            _byServiceType[key] = bucket;
                        }

                        bucket.Add(system);
                    }
                }
            }
        }

        /// <summary>The number of systems in the library.</summary>
        public int Count => _all.Count;

        /// <summary>
        /// The systems worth assessing for an opening.
        /// Falls back to the whole library when the opening's service is not established, since no
        /// service type can be named to narrow by.
        /// </summary>
        public IReadOnlyList<TestedSystem> CandidatesFor(PenetrationAssessmentContext context)
        {
            if (context is null) throw new ArgumentNullException(nameof(context));

            var occupying = context.Configuration.OccupyingPenetrations;
            if (occupying.Count == 0)
            {
                // An opening with no occupiers is matched against the systems declared for the
                // Blank type plus the unclassified ones.
                return Bucket(Core.Model.Values.ServiceType.Blank.ToString());
            }

            var keys = new HashSet<string>(StringComparer.Ordinal);
            foreach (var penetration in occupying)
            {
                // One occupier of unestablished type sends back the whole library, because no type
                // can be named for it.
                if (!penetration.Service.Classification.IsTypeEstablished)
                {
                    return _all;
                }

                keys.Add(penetration.Service.Classification.Type.ToString());
            }

            // Every occupier's type must be covered, so the answer is the intersection of their
            // buckets, walked from the smallest one.
            List<TestedSystem>? pivotBucket = null;
            string? pivotKey = null;
            foreach (var key in keys)
            {
                var bucket = Bucket(key);
                if (pivotBucket is null || bucket.Count < pivotBucket.Count)
                {
                    pivotBucket = bucket;
                    pivotKey = key;
                }
            }

            // Reached only when no keys were gathered, which the occupier check above already
            // prevents.
            if (pivotBucket is null)
            {
                return _all;
            }

            // When one type is claimed no re-test is made: membership in the single bucket is
            // membership in the answer.
            if (keys.Count == 1)
            {
                return pivotBucket;
            }

            var result = new List<TestedSystem>();
            foreach (var system in pivotBucket)
            {
                bool inEveryBucket = true;
                foreach (var key in keys)
                {
                    // Unclassified systems are in every bucket, so they always pass this test; the
                    // pivot bucket is skipped since its members are already known to be in it.
                    if (!string.Equals(key, pivotKey, StringComparison.Ordinal) && !Bucket(key).Contains(system))
                    {
                        inEveryBucket = false;
                        break;
                    }
                }

                if (inEveryBucket)
                {
                    result.Add(system);
                }
            }
            return result;
        }

        /// <summary>
        /// The systems that declare no known service type, followed by the systems whose declared
        /// service type is the given one.
        /// </summary>
        private List<TestedSystem> Bucket(string key)
        {
            // Each call builds a fresh list, so callers may keep or change it without touching the
            // index.
            var bucket = new List<TestedSystem>(_unclassified);
            if (_byServiceType.TryGetValue(key, out var tested))
            {
                bucket.AddRange(tested);
            }

            return bucket;
        }
    }
}
