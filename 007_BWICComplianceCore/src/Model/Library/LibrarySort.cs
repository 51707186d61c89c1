namespace BWICCompliance.Core.Model.Library {
    /// <summary>What the library view is ordered by.</summary>
    public enum LibrarySort {
        /// <summary>
        /// The document reference, falling back to the id where a record has none. First, so an unset
        /// sort orders by the reference people look records up by.
        /// </summary>
        SystemReference,
        Title,
        /// <summary>The manufacturer's id.</summary>
        Manufacturer,
        /// <summary>Strongest evidence first.</summary>
        EvidenceBasis,
        /// <summary>In the order of the review: draft first, archived last.</summary>
        LifecycleState,
        Revision
    }
}
