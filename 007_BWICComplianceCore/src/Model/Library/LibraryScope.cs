namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// Where a library record belongs. Global is the authoritative default; Company and Project are
    /// overlays.
    /// </summary>
    public enum LibraryScope {
        /// <summary>
        /// Global is first, so an unset scope falls back to the authoritative library.
        /// </summary>
        Global,
        Company,
        Project
    }
}
