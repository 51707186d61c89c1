namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// How firmly <see cref="HostAttributor.Choose"/> settled on a host for an opening's point.
    /// </summary>
    public enum HostAttributionQuality
    {
        /// <summary>No footprint that could hold the opening holds its point.</summary>
        None,

        /// <summary>Exactly one footprint holds the point.</summary>
        Sole,

        /// <summary>Several hold the point and one is clearly the closer fit.</summary>
        Decisive,

        /// <summary>Several hold the point and none is clearly the closer fit, so the pick needs review.</summary>
        Ambiguous
    }
}
