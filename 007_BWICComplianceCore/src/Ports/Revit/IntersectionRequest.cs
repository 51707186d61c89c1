using System;
using BWICCompliance.Core.Model.Modelling;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// One opening and one service to measure against each other, in the host the opening sits in.
    /// </summary>
    public sealed class IntersectionRequest
    {
        public IntersectionRequest(BwicOpening opening, MepCandidate candidate, HostConstruction? host)
        {
            Opening = opening ?? throw new ArgumentNullException(nameof(opening));
            Candidate = candidate ?? throw new ArgumentNullException(nameof(candidate));
            Host = host;
        }

        /// <summary>The opening.</summary>
        public BwicOpening Opening { get; }

        /// <summary>The service that may pass through it.</summary>
        public MepCandidate Candidate { get; }

        /// <summary>The opening's primary host, whose geometry the service is measured against; null when none was found.</summary>
        public HostConstruction? Host { get; }
    }
}
