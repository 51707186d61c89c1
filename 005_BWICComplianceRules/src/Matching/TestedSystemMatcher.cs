using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Rules;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Services;
using BWICCompliance.Rules.Evaluation;

namespace BWICCompliance.Rules.Matching
{
    /// <summary>
    /// Compares each opening with the criteria files available for assessment.
    /// </summary>
    public static class TestedSystemMatcher
    {
        /// <summary>
        /// Runs each opening in the model through each assessment candidate.
        /// </summary>
        public static MatchOutcome Match(PenetrationAssessmentContext context, IReadOnlyList<TestedSystem> candidates, Ruleset ruleset)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (candidates == null) throw new ArgumentNullException(nameof(candidates));
            if (ruleset == null) throw new ArgumentNullException(nameof(ruleset));

            // Every candidate is evaluated and kept, not only the clear one, so the outcome can
            // show why the others lost.
            var evaluated = new List<CandidateMatch>(candidates.Count);
            foreach (var candidate in candidates)
                evaluated.Add(Evaluate(context, candidate, ruleset));

            // Ranking before the scan below makes the first clear candidate also the best-ranked
            // clear one; when none is clear, the outcome's first field is null.
            Rank(evaluated);

            CandidateMatch clear = null;
            foreach (var candidate in evaluated)
            {
                if (!candidate.IsClear) continue;
                clear = candidate;
                break;
            }

            return new MatchOutcome(clear, evaluated, candidates.Count, null);
        }

        /// <summary>
        /// Compares one opening with one test result file.
        /// </summary>
        public static CandidateMatch Evaluate(PenetrationAssessmentContext context, TestedSystem system, Ruleset ruleset)
        {
            var hostOnly = HostOnly(ruleset);
            var serviceOnly = ServiceOnly(ruleset);
            var host = ChooseHost(context, system, hostOnly);

            var checks = new List<CheckOutcome>();
            var penetrations = context.Configuration.OccupyingPenetrations;

            // An opening with no penetrations still produces checks, so a candidate is never
            // judged on an empty list.
            if (penetrations.Count == 0)
            {
                // An opening with nothing in it is judged on the barrier alone.
                checks.AddRange(CriterionRunner.Run(context, null, system, host, ChooseService(context, null, system, serviceOnly), ruleset));
                return new CandidateMatch(system, checks, Proximity(checks));
            }

            var services = ServiceGrouping.Count(penetrations);
            // With this policy the indeterminate check is added on top of the per-service checks,
            // so such a candidate can never be clear but is still ranked.
            if (services > 1 && ruleset.Settings.MultiServiceOpeningPolicy == MultiServicePolicy.HumanReviewAlways)
            {
                checks.Add(CheckOutcome.Indeterminate("multiService", "Several services in one opening",
                    services.ToString(CultureInfo.InvariantCulture), "reviewed by policy",
                    "This project sends every opening carrying more than one service to a human, whatever the documentation says.",
                    "MULTI_SERVICE_ALWAYS_REVIEW"));
            }

            // A run laid through one fire wrap or collar is assessed as one service.
            foreach (var penetration in ServiceGrouping.Assessable(penetrations))
            {
                var service = ChooseService(context, penetration, system, serviceOnly);
                foreach (var check in CriterionRunner.Run(context, penetration, system, host, service, ruleset))
                    checks.Add(Tag(check, penetration, penetrations));
            }

            return new CandidateMatch(system, checks, Proximity(checks));
        }

        // --- choosing between several rows of the SAME marking ------------------------

        private static HostSpec ChooseHost(PenetrationAssessmentContext context, TestedSystem system, Ruleset hostOnly)
        {
            // No host rows gives a null host, and a single row is used without running any
            // criteria.
            if (system.HostSpecs.Count <= 1) return system.HostSpecs.Count == 1 ? system.HostSpecs[0] : null;

            // The host KIND is the one fact every sub-kind of that host must agree on,
            // and most projects only know the kind. Comparing kinds first is right
            // (a steel stud is not a plasterboard wall) and it is also what stops an
            // entry that says nothing from scoring criteria that do not apply to it.
            var candidates = OfMatchingKind(system.HostSpecs, context.Configuration.Host);

            HostSpec best = null;
            CheckTally bestTally = null;
            // Ties keep the earlier row, because IsBetter needs a strictly smaller count to
            // replace the incumbent.
            foreach (var candidate in candidates)
            {
                var checks = CriterionRunner.Run(context, null, system, candidate, null, hostOnly);
                var tally = new CheckTally(checks);
                if (bestTally == null || IsBetter(tally, bestTally))
                {
                    best = candidate;
                    bestTally = tally;
                }
            }
            return best;
        }

        private static IReadOnlyList<HostSpec> OfMatchingKind(IReadOnlyList<HostSpec> specs, HostConstruction host)
        {
            var kind = host?.Kind ?? HostKind.Unknown;
            // An unknown kind filters nothing; a known kind that no row carries also falls back to
            // every row, so the result is never empty.
            if (kind == HostKind.Unknown) return specs;

            var matching = new List<HostSpec>();
            foreach (var spec in specs) if (spec.HostKind == kind) matching.Add(spec);
            return matching.Count > 0 ? matching : specs;
        }

        private static ServiceSpec ChooseService(PenetrationAssessmentContext context, Penetration penetration,
            TestedSystem system, Ruleset serviceOnly)
        {
            // A null penetration (an empty opening) reaches the filters below as an Unknown
            // type and material, so every row stays in the running.
            if (system.ServiceSpecs.Count <= 1) return system.ServiceSpecs.Count == 1 ? system.ServiceSpecs[0] : null;

            // PENETRATION-LEVEL matching. A row is chosen for THIS service, so its sizes
            // are compared with this service's nominal size and its construction with its
            // material, the same way the host kind narrows which host sizes are used.
            var candidates = OfMatchingMaterial(OfMatchingType(system.ServiceSpecs, penetration), penetration);

            ServiceSpec best = null;
            CheckTally bestTally = null;
            foreach (var candidate in candidates)
            {
                var checks = CriterionRunner.Run(context, penetration, system, null, candidate, serviceOnly);
                var tally = new CheckTally(checks);
                if (bestTally == null || IsBetter(tally, bestTally))
                {
                    best = candidate;
                    bestTally = tally;
                }
            }
            return best;
        }

        private static IReadOnlyList<ServiceSpec> OfMatchingType(IReadOnlyList<ServiceSpec> specs, Penetration penetration)
        {
            // The penetration's service type is the one it was declared or inferred as.
            var type = penetration?.Service.Type ?? ServiceType.Unknown;
            if (type == ServiceType.Unknown) return specs;

            var matching = new List<ServiceSpec>();
            foreach (var spec in specs) if (spec.ServiceType == type) matching.Add(spec);
            return matching.Count > 0 ? matching : specs;
        }

        /// <summary>
        /// Narrows a result file's service rows to the ones whose construction covers the
        /// service being assessed. A row that says nothing about its construction covers
        /// everything; when no row covers the service, all rows are kept.
        /// </summary>
        private static IReadOnlyList<ServiceSpec> OfMatchingMaterial(IReadOnlyList<ServiceSpec> specs, Penetration penetration)
        {
            var material = penetration?.Service.Material ?? ServiceMaterial.Unknown;
            // A single row is kept whatever its material, so filtering can never leave nothing to
            // choose.
            if (material == ServiceMaterial.Unknown || specs.Count <= 1) return specs;

            var matching = new List<ServiceSpec>();
            foreach (var spec in specs)
            {
                if (spec.Material == ServiceMaterial.Unknown) matching.Add(spec);
                else if (ConstructionTaxonomy.Covers(material, spec.Material) == Trilean.True) matching.Add(spec);
            }
            return matching.Count > 0 ? matching : specs;
        }

        private static bool IsBetter(CheckTally candidate, CheckTally incumbent)
        {
            // Failures dominate: one fewer failure beats any number of extra indeterminate checks.
            if (candidate.Failed != incumbent.Failed) return candidate.Failed < incumbent.Failed;
            return candidate.Indeterminate < incumbent.Indeterminate;
        }

        /// <summary>
        /// Orders candidates: fewest failures first, then fewest indeterminate checks,
        /// then closest proximity, then the library's preference.
        /// </summary>
        private static void Rank(List<CandidateMatch> candidates)
        {
            candidates.Sort(delegate(CandidateMatch left, CandidateMatch right)
            {
                if (left.Tally.Failed != right.Tally.Failed) return left.Tally.Failed.CompareTo(right.Tally.Failed);
                if (left.Tally.Indeterminate != right.Tally.Indeterminate) return left.Tally.Indeterminate.CompareTo(right.Tally.Indeterminate);
                // Proximities within 0.0001 count as equal, and the comparison is reversed so that
                // the higher proximity sorts first.
                if (Math.Abs(left.Proximity - right.Proximity) > 0.0001) return right.Proximity.CompareTo(left.Proximity);
                // List.Sort is unstable, so this final tie-break is what keeps the order
                // repeatable among otherwise equal candidates.
                return CandidatePreference.Compare(left.System, right.System);
            });
        }

        /// <summary>
        /// Indeterminate checks are left out of both sum and count. For example, Pass,
        /// NotApplicable, Fail and Indeterminate give (1 + 0.5 + 0) / 3 = 0.5. With no scored
        /// checks the result is 0.
        /// </summary>
        private static double Proximity(IReadOnlyList<CheckOutcome> checks)
        {
            double total = 0.0;
            int scored = 0;
            foreach (var check in checks)
            {
                switch (check.Verdict)
                {
                    case CheckVerdict.Pass: total += 1.0; scored++; break;
                    case CheckVerdict.NotApplicable: total += 0.5; scored++; break;
                    case CheckVerdict.Fail: scored++; break;
                }
            }
            return scored == 0 ? 0.0 : total / scored;
        }

        private static CheckOutcome Tag(CheckOutcome check, Penetration penetration, IReadOnlyList<Penetration> siblings)
        {
            var serviceId = penetration.Service.Ref.UniqueId;
            // Prefixing the spec row id shows which service row of the file the check was made
            // against.
            var statement = check.SpecRowId == null ? serviceId : check.SpecRowId + " · " + serviceId;
            return new CheckOutcome(check.CriterionId, check.Label, check.Verdict, check.ModelValue,
                check.SystemValue, check.Message, check.ReasonCode, check.Confidence,
                statement, check.ModelPath, Describe(penetration, ServiceGrouping.PartOfRun(siblings, penetration)));
        }

        /// <summary>
        /// What the service is, in the words the project used, with its provenance.
        /// </summary>
        private static string Describe(Penetration penetration, string partOfRun = null)
        {
            var service = penetration.Service;
            var words = new StringBuilder(48);

            // Words, not enum names: this label is exactly what the assessment workbench
            // shows a human, and "CableBundle" reads as a class name.
            words.Append(LibraryRowProjector.Words(service.Type));

            // The construction is the fact that decides the fire treatment, so a reviewer
            // needs to see it here.
            var material = LibraryRowProjector.Words(service.Material);
            // The material is left out when there is no word for it or the word is "not stated",
            // so only a known construction is shown.
            if (!string.IsNullOrWhiteSpace(material) && !string.Equals(material, "not stated", StringComparison.Ordinal))
                words.Append(", ").Append(material);

            var size = service.DescribeSize();
            if (!string.IsNullOrWhiteSpace(size)) words.Append(' ').Append(size);

            // Grouped only when the fire stop really is one opening: when a cable tray is
            // modelled as several penetrations run through one fire wrap, NAMING
            // the others here is what stops a human rejecting the tray for not saying it.
            if (!string.IsNullOrEmpty(partOfRun)) words.Append("  ·  ").Append(partOfRun);
            // The model reference id always ends the label, so a human can find the element even
            // when every other part is blank.
            return words.Append("  ·  ").Append(service.Ref.Id.ToString(CultureInfo.InvariantCulture)).ToString();
        }

        // --- sub-rulesets ---------------------------------------------------------------

        private static Ruleset HostOnly(Ruleset ruleset)
        {
            return Subset(ruleset, "hostSpec");
        }

        private static Ruleset ServiceOnly(Ruleset ruleset)
        {
            return Subset(ruleset, "serviceSpec");
        }

        private static Ruleset Subset(Ruleset ruleset, string prefix)
        {
            var criteria = new List<Criterion>();
            foreach (var criterion in ruleset.Criteria)
                if (criterion.SystemPath.StartsWith(prefix, StringComparison.Ordinal)) criteria.Add(criterion);

            // A side with no criteria of its own is still judged by the ruleset's first criterion.
            if (criteria.Count == 0) criteria.Add(ruleset.Criteria[0]);
            // Required data are dropped, so running a sub-ruleset only scores rows and demands
            // nothing of the model.
            return new Ruleset(ruleset.RulesetId, ruleset.Version, ruleset.Title, ruleset.Settings,
                Array.Empty<RequiredDatum>(), criteria);
        }
    }
}
