namespace BWICCompliance.Core.Configuration {
    /// <summary>
    /// One opening and the package — the trade or team — responsible for it.
    /// </summary>
    public sealed class PackageAssignment {
        /// <summary>The opening's Revit unique id. A row without one names no opening.</summary>
        public string OpeningId { get; set; } = string.Empty;

        /// <summary>The package the opening is assigned to.</summary>
        public string Package { get; set; } = string.Empty;

        /// <summary>The opening's family when it was assigned, so the file reads to a person.</summary>
        public string? FamilyName { get; set; }

        /// <summary>The opening's type when it was assigned, so the file reads to a person.</summary>
        public string? TypeName { get; set; }
    }
}
