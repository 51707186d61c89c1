using System;
using BWICCompliance.Core.Model.Modelling;

namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// One opening as it goes into an assessment: its configuration and the project's policy. The
    /// policy is never null, so a rule that reads it need not check.
    /// </summary>
    public sealed class PenetrationAssessmentContext {
        /// <param name="configuration">The opening, its host and the services through it.</param>
        /// <param name="policy">The project's policy; null is read as <see cref="AssessmentPolicy.Unconstrained"/>.</param>
        public PenetrationAssessmentContext(OpeningConfiguration configuration, AssessmentPolicy? policy) {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            Policy = policy ?? AssessmentPolicy.Unconstrained;
            // The opening is identified the way its penetrations name it: by the element's unique id.
            OpeningId = configuration.Opening?.Ref?.UniqueId ?? string.Empty;
        }

        /// <summary>The opening as it was assembled.</summary>
        public OpeningConfiguration Configuration { get; }

        /// <summary>What this project allows a matched system to be. Never null.</summary>
        public AssessmentPolicy Policy { get; }

        /// <summary>The opening's element unique id, or empty when the opening carries none.</summary>
        public string OpeningId { get; }
    }
}
