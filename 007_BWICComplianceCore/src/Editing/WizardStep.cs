namespace BWICCompliance.Core.Editing {
    /// <summary>
    /// Where the operator is in the new-opening wizard, in the order the steps are taken.
    /// </summary>
    public enum WizardStep {
        /// <summary>The file, the opening, level, phase, rigid or flexible, and construction decision.</summary>
        BasicInformation,
        /// <summary>Host identity, opening orientation and the wall snapshot.</summary>
        HostConstruction,
        /// <summary>The detected or chosen penetrating service.</summary>
        PenetratingService,
        /// <summary>What goes in, around and on it.</summary>
        OpeningConfiguration,
        /// <summary>Installation requirements.</summary>
        InstallationRequirements,
        /// <summary>The selected library entry as evidence, and the documents themselves.</summary>
        Evidence,
        /// <summary>The open situations, then the matched library entry.</summary>
        Review,
        /// <summary>The deliberate send.</summary>
        Submit
    }
}
