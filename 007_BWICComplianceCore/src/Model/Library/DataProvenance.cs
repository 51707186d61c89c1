namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// How a value arrived. A value the tool's own extraction produced is candidate data -
    /// real, checkable, and not known to be right - and must stay distinguishable from one a person
    /// keyed in or imported.
    /// </summary>
    public enum DataProvenance {
        /// <summary>
        /// Only AiExtractedUnverified marks candidate data; Manual and Imported are both values
        /// supplied by people.
        /// </summary>
        Manual,
        Imported,
        /// <summary>Produced by the extraction pass and not yet checked against the document.</summary>
        AiExtractedUnverified
    }
}
