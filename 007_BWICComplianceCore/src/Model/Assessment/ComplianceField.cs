namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// Every compliance parameter, named once so a writer cannot misspell one.
    /// </summary>
    public enum ComplianceField {
        Status,
        Reason,
        ReasonCode,
        TestedSystem,
        Manufacturer,
        Product,
        EvidenceReference,
        ReviewStatus,
        DatabaseVersion,
        AssessmentDate,
        RulesetVersion,
        PluginVersion,
        /// <summary>Number of penetrating services at the opening.</summary>
        ServiceCount,
        /// <summary>Service descriptions.</summary>
        Services,
        /// <summary>
        /// Values are implicit and in order, so inserting a member shifts every later one's number.
        /// </summary>
        NearestSystem
    }
}
