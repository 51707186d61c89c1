namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// Whether a model (the open one or a link) could be searched, and if not, why.
    /// </summary>
    public enum ModelSourceAvailability {
        /// <summary>Readable and searched.</summary>
        Available,
        /// <summary>Left out on purpose by the settings or the scan scope.</summary>
        Excluded,
        /// <summary>Not loaded, so nothing inside it could be read.</summary>
        Unavailable,
        /// <summary>Loaded, but where it sits could not be read, so its contents cannot be placed.</summary>
        Unreadable,
        /// <summary>The same file at the same position as one already searched, so not searched again.</summary>
        Duplicate
    }
}
