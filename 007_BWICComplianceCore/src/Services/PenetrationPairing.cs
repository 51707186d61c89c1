using System;
using System.Collections.Generic;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// The broad phase of the scan: which services can be anywhere near which opening.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The services are indexed once on a grid and each opening asks it for the services whose box
    /// comes within the broad-phase margin of its own. The exact test is the intersection tester's;
    /// this only keeps a pair that cannot touch from costing a solid intersection.
    /// </para>
    /// <para>
    /// A service that passes just beside an opening is kept, because the tester is what establishes
    /// that it does not pass through, and an opening is read as empty only when every service tested
    /// against it came back clear. The margin is what lets a service modelled a few millimetres off
    /// its hole still be found in it.
    /// </para>
    /// </remarks>
    public sealed class PenetrationPairing
    {
        private readonly IntersectionSettings _settings;

        public PenetrationPairing(IntersectionSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        /// <summary>
        /// One shortlist per opening, in the order given. An opening with no box gets an empty
        /// shortlist marked as not searchable.
        /// </summary>
        public PairingResult Pair(IReadOnlyList<BwicOpening> openings, IReadOnlyList<MepCandidate> services)
        {
            if (openings == null)
            {
                throw new ArgumentNullException(nameof(openings));
            }

            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            // Each service is indexed by its position, so a shortlist can be put back into the order
            // the services were collected in whichever cells they were found through.
            var positions = new List<int>(services.Count);
            for (int i = 0; i < services.Count; i++)
            {
                if (services[i] != null)
                {
                    positions.Add(i);
                }
            }

            SpatialIndex<int> index = SpatialIndex<int>.Build(positions, i => services[i].BoundingBox);
            // A negative margin would shrink the search inside the opening's own box; it is read as none.
            Length margin = Length.FromMillimetres(Math.Max(0d, _settings.BroadPhaseMarginMillimetres));

            var shortlists = new List<OpeningShortlist>(openings.Count);
            foreach (BwicOpening opening in openings)
            {
                if (opening == null)
                {
                    throw new ArgumentException("The list of openings holds a null entry.", nameof(openings));
                }

                if (opening.BoundingBox is null)
                {
                    shortlists.Add(new OpeningShortlist(opening, Array.Empty<MepCandidate>(), wasSearchable: false));
                    continue;
                }

                var found = new List<int>(index.Query(opening.BoundingBox.Value, margin));
                found.Sort();

                var candidates = new List<MepCandidate>(found.Count);
                foreach (int position in found)
                {
                    candidates.Add(services[position]);
                }

                shortlists.Add(new OpeningShortlist(opening, candidates, wasSearchable: true));
            }

            return new PairingResult(shortlists, index.Count, index.CellSizeMillimetres);
        }
    }
}
