namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// How the host of a service was found, so a line that passes through a construction without
    /// meeting it is never reported as undetected.
    /// </summary>
    public enum HostResolutionMethod {
        /// <summary>
        /// None means no attempt succeeded; it is distinct from PassesThrough, which is a confirmed
        /// finding.
        /// </summary>
        None,
        /// <summary>Revit's own host relationship.</summary>
        RevitHost,
        /// <summary>
        /// Each method records which route found the host, so results from different routes can be
        /// told apart.
        /// </summary>
        GeometricContainment,
        /// <summary>Closest face along the axis.</summary>
        NearestFace,
        ParentFamily,
        UserOverride,
        /// <summary>Geometry explicitly decided that the line crosses no host. This is strictly better
        /// than <see cref="None"/>, because a failed attempt and a confirmed pass are different things.
        /// </summary>
        PassesThrough,
        /// <summary>
        /// The construction was read as itself, by its own bounding box, rather than found as the
        /// host of an opening or a service.
        /// </summary>
        DirectBoundingBox
    }
}
