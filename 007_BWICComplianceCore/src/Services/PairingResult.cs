using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// The broad phase's answer: for every opening, the services worth testing exactly, and what the
    /// index saved.
    /// </summary>
    public sealed class PairingResult
    {
        public PairingResult(
            IReadOnlyList<OpeningShortlist> shortlists,
            int servicesIndexed,
            double cellSizeMillimetres)
        {
            Shortlists = shortlists ?? throw new ArgumentNullException(nameof(shortlists));
            ServicesIndexed = servicesIndexed;
            CellSizeMillimetres = cellSizeMillimetres;

            int pairs = 0;
            foreach (OpeningShortlist shortlist in shortlists)
            {
                pairs += shortlist.Candidates.Count;
            }

            PairsToTest = pairs;
        }

        /// <summary>One per opening, in the order the openings were given.</summary>
        public IReadOnlyList<OpeningShortlist> Shortlists { get; }

        /// <summary>How many services the index was built over.</summary>
        public int ServicesIndexed { get; }

        /// <summary>The grid cell size the index chose, for the log.</summary>
        public double CellSizeMillimetres { get; }

        /// <summary>The opening and service pairs left to test exactly.</summary>
        public int PairsToTest { get; }

        /// <summary>
        /// The pairs a test of every opening against every service would have made and the index
        /// ruled out. Computed in 64 bits, because a large model's product overflows an int.
        /// </summary>
        public long PairsAvoided => ((long)Shortlists.Count * ServicesIndexed) - PairsToTest;
    }
}
