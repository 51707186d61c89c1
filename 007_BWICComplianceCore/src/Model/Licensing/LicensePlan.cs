namespace BWICCompliance.Core.Model.Licensing {
    /// <summary>The plan a licence gives this machine, read from its tier.</summary>
    public enum LicensePlan {
        /// <summary>No licence in force: the tier is not read.</summary>
        None,
        Standard,
        Professional,
        Enterprise
    }
}
