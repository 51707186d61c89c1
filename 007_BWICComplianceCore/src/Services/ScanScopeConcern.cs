namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// What a <see cref="ScanScopeWarning"/> is about, so a reader can act on the kind of warning
    /// without parsing its message.
    /// </summary>
    public enum ScanScopeConcern
    {
        /// <summary>Active-view coverage was chosen and the active view cannot be scanned.</summary>
        ViewNotScannable,

        /// <summary>A ticked link is no longer placed in the model.</summary>
        SourceMissing,

        /// <summary>No searched model is read for walls and floors.</summary>
        NoHostSource,

        /// <summary>No searched model is read for services.</summary>
        NoServiceSource,

        /// <summary>No opening category is ticked, which the scan reads as every category.</summary>
        NoOpeningCategory,

        /// <summary>A ticked link is not loaded, so nothing in it can be read.</summary>
        LinkNotLoaded,

        /// <summary>A ticked link is hidden in the active view and will be skipped.</summary>
        LinkHiddenInView
    }
}
