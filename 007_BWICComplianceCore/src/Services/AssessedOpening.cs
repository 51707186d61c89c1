using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// One opening as a finished run reports it: the configuration that was assessed, the result,
    /// the system proven to cover it, the nearest system considered, the advice offered and every
    /// other system that also covers it. The dashboard, the schedule, the record and the write-back
    /// all read this one shape, so none of them decides anything again.
    /// </summary>
    public sealed class AssessedOpening
    {
        /// <summary>Creates an assessed opening.</summary>
        /// <param name="configuration">The opening as it was assessed.</param>
        /// <param name="result">What the check concluded.</param>
        /// <param name="covering">The system proven to cover the opening, or null when none was.</param>
        /// <param name="advice">The route to compliance offered; null is read as none.</param>
        /// <param name="alternatives">Other systems that also cover it, as text; null is read as none.</param>
        /// <param name="nearest">The closest system considered, satisfied or not, or null.</param>
        public AssessedOpening(
            OpeningConfiguration configuration,
            ComplianceResult result,
            TestedSystem covering,
            RouteToComplianceAdvice advice,
            IReadOnlyList<string> alternatives,
            TestedSystem nearest)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            Result = result ?? throw new ArgumentNullException(nameof(result));
            Covering = covering;
            // Never null after construction, so readers need not check.
            Advice = advice ?? RouteToComplianceAdvice.None;
            Alternatives = alternatives ?? Array.Empty<string>();
            Nearest = nearest;
        }

        /// <summary>The opening, its host and the services in it, as they were assessed.</summary>
        public OpeningConfiguration Configuration { get; }

        /// <summary>The opening-level result.</summary>
        public ComplianceResult Result { get; }

        /// <summary>The system proven to cover the opening, or null.</summary>
        public TestedSystem Covering { get; }

        /// <summary>The route to compliance offered for the opening.</summary>
        public RouteToComplianceAdvice Advice { get; }

        /// <summary>Other systems that also cover the opening, as "reference — title".</summary>
        public IReadOnlyList<string> Alternatives { get; }

        /// <summary>The closest system considered, satisfied or not — what a rejection names.</summary>
        public TestedSystem Nearest { get; }

        /// <summary>The system the opening is reported against: the covering one, else the nearest.</summary>
        public TestedSystem ReportedSystem => Covering ?? Nearest;
    }
}
