namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// What produced a detection.
    /// </summary>
    public enum DetectionSource {
        /// <summary>
        /// A detection records only what produced it, not how good it is.
        /// </summary>
        Rule,
        /// <summary>A person placed a mark.</summary>
        ManualMark,
        LinkedModel
    }
}
