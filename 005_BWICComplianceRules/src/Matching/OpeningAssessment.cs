using System;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Modelling;

namespace BWICCompliance.Rules.Matching
{
    /// <summary>
    /// One assessed opening: its configuration, its result, the match behind it and the advice offered.
    /// </summary>
    public sealed class OpeningAssessment
    {
        /// <summary>Creates an opening assessment; missing advice is recorded as none.</summary>
        public OpeningAssessment(
            OpeningConfiguration configuration,
            ComplianceResult result,
            MatchOutcome match,
            RouteToComplianceAdvice? advice)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            Result = result ?? throw new ArgumentNullException(nameof(result));
            Match = match ?? throw new ArgumentNullException(nameof(match));
            // Advice is never null after construction, so readers need not check it.
            Advice = advice ?? RouteToComplianceAdvice.None;
        }

        /// <summary>The opening as it was assessed.</summary>
        public OpeningConfiguration Configuration { get; }

        /// <summary>The opening-level assessment result.</summary>
        public ComplianceResult Result { get; }

        /// <summary>The candidate systems that were considered for the opening.</summary>
        public MatchOutcome Match { get; }

        /// <summary>The route to compliance offered for the opening.</summary>
        public RouteToComplianceAdvice Advice { get; }
    }
}
