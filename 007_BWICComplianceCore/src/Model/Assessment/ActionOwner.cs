namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// Who must act before this opening can be taken further. Kept apart from the status because
    /// "fix your model" and "get it approved" are the same Review Required status with different owners.
    /// </summary>
    public enum ActionOwner {
        /// <summary>The person who detected the opening.</summary>
        Modeller,
        /// <summary>Whoever administers the organisation.</summary>
        BimManager,
        /// <summary>Chartered authority for the structural judgement.</summary>
        DesignEngineer,
        /// <summary>Chartered authority for the fire judgement.</summary>
        FireEngineer,
        /// <summary>The manufacturer, for data the product itself does not carry.</summary>
        Manufacturer,
        /// <summary>Whoever owns the library.</summary>
        LibraryOwner,
        /// <summary>The project team as a whole, where no one role is named.</summary>
        ProjectTeam
    }
}
