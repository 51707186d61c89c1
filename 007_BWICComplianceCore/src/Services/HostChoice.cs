namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Which footprint <see cref="HostAttributor.Choose"/> picked for an opening's point, and how
    /// firmly.
    /// </summary>
    public sealed class HostChoice
    {
        public HostChoice(int index, HostAttributionQuality quality, int containing, double depth)
        {
            Index = index;
            Quality = quality;
            Containing = containing;
            Depth = depth;
        }

        /// <summary>Nothing holds the point.</summary>
        public static HostChoice None { get; } = new HostChoice(-1, HostAttributionQuality.None, 0, double.NaN);

        /// <summary>The chosen footprint's position in the list given; below zero when none was chosen.</summary>
        public int Index { get; }

        public HostAttributionQuality Quality { get; }

        /// <summary>How many footprints that could hold the opening hold its point.</summary>
        public int Containing { get; }

        /// <summary>The chosen footprint's depth score, NaN when none was chosen.</summary>
        public double Depth { get; }
    }
}
