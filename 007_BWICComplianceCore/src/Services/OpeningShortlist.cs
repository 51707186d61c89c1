using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Modelling;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// One opening and the services close enough to it to be worth an exact intersection test.
    /// </summary>
    public sealed class OpeningShortlist
    {
        public OpeningShortlist(BwicOpening opening, IReadOnlyList<MepCandidate> candidates, bool wasSearchable)
        {
            Opening = opening ?? throw new ArgumentNullException(nameof(opening));
            Candidates = candidates ?? throw new ArgumentNullException(nameof(candidates));
            WasSearchable = wasSearchable;
        }

        public BwicOpening Opening { get; }

        /// <summary>The services to test against the opening, in the order they were collected.</summary>
        public IReadOnlyList<MepCandidate> Candidates { get; }

        /// <summary>
        /// False when the opening has no box to search around, so its empty list is missing data and
        /// not an empty opening.
        /// </summary>
        public bool WasSearchable { get; }
    }
}
