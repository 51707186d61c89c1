using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// What stands between an opening and a tested system, and what can be done about it: the
    /// causes, the actions the catalogue offers for them, and the systems that came closest.
    /// </summary>
    public sealed class RouteToComplianceAdvice {
        /// <summary>No advice: what a covered opening carries.</summary>
        public static RouteToComplianceAdvice None { get; } = new RouteToComplianceAdvice(null, null, null);

        /// <param name="causes">Why the opening is not covered; null is read as none.</param>
        /// <param name="actions">What can be done, in cause order; null is read as none.</param>
        /// <param name="nearMisses">The closest candidates that did not cover it; null is read as none.</param>
        public RouteToComplianceAdvice(
            IReadOnlyList<FailureCause>? causes,
            IReadOnlyList<SuggestedAction>? actions,
            IReadOnlyList<CandidateMatch>? nearMisses) {
            Causes = causes ?? Array.Empty<FailureCause>();
            Actions = actions ?? Array.Empty<SuggestedAction>();
            NearMisses = nearMisses ?? Array.Empty<CandidateMatch>();
        }

        /// <summary>Why the opening is not covered, most widespread first. Never null.</summary>
        public IReadOnlyList<FailureCause> Causes { get; }

        /// <summary>What can be done, each action once. Never null.</summary>
        public IReadOnlyList<SuggestedAction> Actions { get; }

        /// <summary>The closest candidates that did not cover the opening. Never null.</summary>
        public IReadOnlyList<CandidateMatch> NearMisses { get; }
    }
}
