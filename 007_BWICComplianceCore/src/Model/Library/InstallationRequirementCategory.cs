namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// What kind of installation requirement a row states.
    /// </summary>
    public enum InstallationRequirementCategory {
        /// <summary>
        /// Other is first and therefore the default value of an unset field.
        /// </summary>
        Other,
        Fixing,
        Sides,
        Coverage,
        ServiceSupport,
        OpeningPreparation,
        /// <summary>Marking, product identification, inspection record and similar.</summary>
        Identification,
        /// <summary>Installation condition that is not fixing, coverage or support.</summary>
        Conditions
    }
}
