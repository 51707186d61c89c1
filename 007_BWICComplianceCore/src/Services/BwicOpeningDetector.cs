using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Decides which candidate elements are BWIC openings.
    ///
    /// The detector is deliberately free of any Revit types. It can therefore be
    /// exercised exhaustively by unit tests with no Revit installation present,
    /// which is essential when the judgement it makes is commercial.
    /// </summary>
    public sealed class BwicOpeningDetector
    {
        /// <summary>
        /// A pattern that hits this limit makes IsMatch throw RegexMatchTimeoutException, which is
        /// not caught here, so one bad pattern aborts the whole Detect pass rather than rejecting
        /// one element.
        /// </summary>
        private static readonly TimeSpan RegexTimeout = TimeSpan.FromMilliseconds(250);

        private readonly BwicDetectionSettings _settings;
        /// <summary>
        /// Keyed by the exact pattern text with ordinal comparison, so patterns that differ only in
        /// case compile and cache separately. The cache is not synchronised, so one detector must
        /// not classify from several threads at once.
        /// </summary>
        private readonly Dictionary<string, Regex> _regexCache;
        private readonly HashSet<string> _manuallyIncluded;
        private readonly HashSet<string> _manuallyExcluded;

        public BwicOpeningDetector(BwicDetectionSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));

            // Settings are validated once here, so Classify can assume a usable configuration and
            // never checks it again.
            var problems = settings.Validate();
            if (problems.Count > 0)
            {
                throw new ArgumentException(
                    "The detection settings are not usable:" + Environment.NewLine
                        + string.Join(Environment.NewLine, problems),
                    nameof(settings));
            }

            _regexCache = new Dictionary<string, Regex>(StringComparer.Ordinal);
            // Manual marks match element unique ids without regard to case, so an id typed in
            // another case still counts as a mark.
            _manuallyIncluded = new HashSet<string>(settings.ManuallyIncluded, StringComparer.OrdinalIgnoreCase);
            _manuallyExcluded = new HashSet<string>(settings.ManuallyExcluded, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Classifies one candidate, reporting why as well as whether.</summary>
        public DetectionDecision Classify(CandidateElement candidate)
        {
            if (candidate == null)
            {
                throw new ArgumentNullException(nameof(candidate));
            }

            // Every candidate must carry a Ref; the manual sets are keyed only by its UniqueId.
            string uniqueId = candidate.Ref.UniqueId;

            // The explicit user decisions settle the question first and absolutely.
            // The QS must always be able to correct the model the tool thought it saw.
            if (_manuallyExcluded.Contains(uniqueId))
            {
                return DetectionDecision.Rejected("manual-exclusion", "A user excluded this element explicitly.");
            }

            // Exclusion is tested before inclusion, so an element listed in both sets is rejected.
            if (_manuallyIncluded.Contains(uniqueId))
            {
                return DetectionDecision.Accepted(
                    "manual-inclusion",
                    DetectionSource.ManualMark,
                    "A user marked this element as a BWIC opening.");
            }

            // A global deny pattern vetoes everything, even a matching rule. Someone
            // must be able to say "nothing in a 'Dummy' family is an opening".
            string vetoedBy = MatchesAnyPattern(_settings.ExcludeNamePatterns, candidate.FamilyName)
                ?? MatchesAnyPattern(_settings.ExcludeNamePatterns, candidate.TypeName);
            // A veto on either the family name or the type name is enough; the family name is
            // tried first, so the report names the pattern that hit it.
            if (vetoedBy != null)
            {
                return DetectionDecision.Rejected(
                    "exclude-pattern",
                    "Name matches the exclusion pattern '" + vetoedBy + "'.");
            }

            // Rules are tried in configured order and the first enabled match wins, so reordering
            // rules changes which rule id an opening is credited to.
            foreach (DetectionRule rule in _settings.Rules)
            {
                if (!rule.Enabled)
                {
                    continue;
                }

                if (Matches(rule, candidate))
                {
                    // The rule id doubles as the key in the report's per-rule counts.
                    return DetectionDecision.Accepted(rule.Id, DetectionSource.Rule, rule.Description ?? ("Matched rule '" + rule.Id + "'."));
                }
            }

            return DetectionDecision.Rejected("no-rule-matched", "No enabled detection rule matched this element.");
        }

        /// <summary>Classifies a whole collection of candidates.</summary>
        public DetectionReport Detect(IEnumerable<CandidateElement> candidates)
        {
            if (candidates == null)
            {
                throw new ArgumentNullException(nameof(candidates));
            }

            var openings = new List<DetectedCandidate>();
            // Rule ids and rejection codes are counted without regard to case, so two rules whose
            // ids differ only in case share one count.
            var countsByRule = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var rejectionsByReason = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            int considered = 0;

            foreach (CandidateElement candidate in candidates)
            {
                // Counted before classification, so CandidatesConsidered equals the number of
                // openings plus the number of rejections. A null element in the sequence makes
                // Classify throw and ends the pass.
                considered++;
                DetectionDecision decision = Classify(candidate);
                if (decision.IsOpening)
                {
                    openings.Add(new DetectedCandidate(candidate, decision));
                    // TryGetValue leaves existing at 0 for a rule not yet seen, so the first hit
                    // stores 1.
                    countsByRule.TryGetValue(decision.RuleId, out int existing);
                    countsByRule[decision.RuleId] = existing + 1;
                }
                else
                {
                    // Rejections are keyed by their reason code, such as "manual-exclusion" or
                    // "no-rule-matched", because Rejected stores that code as RuleId.
                    rejectionsByReason.TryGetValue(decision.RuleId, out int existing);
                    rejectionsByReason[decision.RuleId] = existing + 1;
                }
            }

            return new DetectionReport(considered, openings, countsByRule, rejectionsByReason);
        }

        /// <summary>
        /// Every non-empty criterion must hold; an empty criterion list does not constrain. A rule
        /// with all lists empty and no parameter condition therefore accepts every candidate it
        /// reaches.
        /// </summary>
        private bool Matches(DetectionRule rule, CandidateElement candidate)
        {
            if (rule.Categories.Count > 0 && !ContainsIgnoreCase(rule.Categories, candidate.BuiltInCategory))
            {
                return false;
            }

            if (rule.FamilyNamePatterns.Count > 0 && MatchesAnyPattern(rule.FamilyNamePatterns, candidate.FamilyName) == null)
            {
                return false;
            }

            if (rule.TypeNamePatterns.Count > 0 && MatchesAnyPattern(rule.TypeNamePatterns, candidate.TypeName) == null)
            {
                return false;
            }

            if (rule.WorksetPatterns.Count > 0)
            {
                // A missing workset becomes an empty string rather than null, because
                // MatchesAnyPattern never matches null; a pattern such as "^$" can then select
                // elements with no workset.
                string worksetName = candidate.WorksetName ?? string.Empty;
                if (MatchesAnyPattern(rule.WorksetPatterns, worksetName) == null)
                {
                    return false;
                }
            }

            if (rule.Parameter != null && !MatchesParameter(rule.Parameter, candidate))
            {
                return false;
            }

            return true;
        }

        private bool MatchesParameter(ParameterCondition condition, CandidateElement candidate)
        {
            // A parameter that is absent fails every operator, including IsTruthy.
            if (!candidate.TryGetParameter(condition.Name, out string value))
            {
                return false;
            }

            // This is a RULE evaluator: "is the parameter truthy", "equals one of these
            // values", "matches this pattern". Finding a named parameter by name and
            // reading its text is an adapter job and does not belong on this type.
            // Every arm of this switch is a value test; nothing in it reads from the
            // model. There is deliberately no Revit import here, and the adapter does
            // the reading before the value arrives.
            switch (condition.Operator)
            {
                case ParameterOperator.Exists:
                    return true;

                case ParameterOperator.IsTruthy:
                    return IsTruthy(value);

                case ParameterOperator.Equals:
                    // Equals is a whole-value, case-insensitive comparison against any listed
                    // value, with no trimming.
                    return ContainsIgnoreCase(condition.Values, value);

                case ParameterOperator.Contains:
                    foreach (string expected in condition.Values)
                    {
                        // An empty expected value is skipped, because IndexOf with an empty string
                        // matches at 0 and would accept any value.
                        if (string.IsNullOrEmpty(expected))
                        {
                            continue;
                        }

                        // From here on value is used as a non-null string, which depends on
                        // TryGetParameter never returning true with null.
                        if (value.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return true;
                        }
                    }

                    return false;

                case ParameterOperator.Matches:
                    return MatchesAnyPattern(condition.Values, value) != null;

                default:
                    throw new NotSupportedException("Parameter operator " + condition.Operator + " is not implemented.");
            }
        }

        /// <summary>
        /// Revit yes/no parameters are reported as "True"/"False"; some projects use 1/0 or Yes/No.
        /// </summary>
        internal static bool IsTruthy(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            string trimmed = value.Trim();
            return trimmed.Equals("true", StringComparison.OrdinalIgnoreCase)
                || trimmed.Equals("yes", StringComparison.OrdinalIgnoreCase)
                || trimmed.Equals("y", StringComparison.OrdinalIgnoreCase)
                || trimmed.Equals("1", StringComparison.Ordinal);
        }

        private static bool ContainsIgnoreCase(IReadOnlyList<string> values, string candidate)
        {
            for (int i = 0; i < values.Count; i++)
            {
                if (string.Equals(values[i], candidate, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first pattern that matches, or null when none does. An empty
        /// pattern never matches: it would otherwise accept every element in the model.
        /// </summary>
        private string MatchesAnyPattern(IReadOnlyList<string> patterns, string input)
        {
            // With no patterns, or with no input, the result is "no match". That is why callers
            // test Count before treating null as a failure.
            if (patterns.Count == 0 || input == null)
            {
                return null;
            }

            for (int i = 0; i < patterns.Count; i++)
            {
                string pattern = patterns[i];
                // An empty pattern is skipped, because as a regex it would match any input.
                if (string.IsNullOrEmpty(pattern))
                {
                    continue;
                }

                // Patterns are unanchored and case-sensitive, because only CultureInvariant is
                // set. "Dummy" therefore matches "MyDummyFamily" but not "dummy".
                if (GetRegex(pattern).IsMatch(input))
                {
                    return pattern;
                }
            }

            return null;
        }

        private Regex GetRegex(string pattern)
        {
            if (_regexCache.TryGetValue(pattern, out Regex cached))
            {
                return cached;
            }

            // The timeout bounds a catastrophic backtrack in a pattern someone typed
            // into a settings file, rather than hanging the walk.
            var regex = new Regex(pattern, RegexOptions.CultureInvariant, RegexTimeout);
            // A pattern that is not a valid regex throws ArgumentException when it is built here,
            // unless settings validation has already refused it.
            _regexCache[pattern] = regex;
            return regex;
        }
    }

    /// <summary>The outcome of classifying one candidate, kept whether or not it was an opening.</summary>
    /// <remarks>
    /// The rejection side is not a convenience. It is the only way to show a
    /// quantity surveyor why an element is not in their schedule, and to correct
    /// the tool when it is wrong.
    /// </remarks>
    public sealed class DetectionDecision
    {
        private DetectionDecision(bool isOpening, string ruleId, DetectionSource source, string reason)
        {
            IsOpening = isOpening;
            RuleId = ruleId;
            Source = source;
            Reason = reason;
        }

        public bool IsOpening { get; }

        public string RuleId { get; }

        public DetectionSource Source { get; }

        public string Reason { get; }

        public static DetectionDecision Accepted(string ruleId, DetectionSource source, string reason)
        {
            return new DetectionDecision(true, ruleId, source, reason);
        }

        public static DetectionDecision Rejected(string reasonCode, string reason)
        {
            // Every rejection reports DetectionSource.Rule, even a manual one; RuleId tells them
            // apart.
            return new DetectionDecision(false, reasonCode, DetectionSource.Rule, reason);
        }

        public override string ToString()
        {
            return (IsOpening ? "OPENING" : "not an opening") + " — " + Reason;
        }
    }

    /// <summary>A candidate and the decision made about it.</summary>
    public sealed class DetectedCandidate
    {
        public DetectedCandidate(CandidateElement candidate, DetectionDecision decision)
        {
            Candidate = candidate ?? throw new ArgumentNullException(nameof(candidate));
            Decision = decision ?? throw new ArgumentNullException(nameof(decision));
        }

        public CandidateElement Candidate { get; }

        public DetectionDecision Decision { get; }
    }

    /// <summary>The result of a detection pass: how many candidates there were and what was found.</summary>
    public sealed class DetectionReport
    {
        public DetectionReport(
            int candidatesConsidered,
            IReadOnlyList<DetectedCandidate> openings,
            IReadOnlyDictionary<string, int> countsByRule,
            IReadOnlyDictionary<string, int> rejectionsByReason)
        {
            CandidatesConsidered = candidatesConsidered;
            Openings = openings ?? throw new ArgumentNullException(nameof(openings));
            CountsByRule = countsByRule ?? throw new ArgumentNullException(nameof(countsByRule));
            RejectionsByReason = rejectionsByReason ?? throw new ArgumentNullException(nameof(rejectionsByReason));
        }

        /// <summary>How many candidates the detector looked at, however they were found.</summary>
        public int CandidatesConsidered { get; }

        public IReadOnlyList<DetectedCandidate> Openings { get; }

        /// <summary>How many openings each rule accounted for.</summary>
        public IReadOnlyDictionary<string, int> CountsByRule { get; }

        /// <summary>How many candidates each reason rejected, to explain why something is missing.</summary>
        public IReadOnlyDictionary<string, int> RejectionsByReason { get; }

        public int OpeningCount => Openings.Count;
    }
}
