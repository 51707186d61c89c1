namespace BWICCompliance.Core.Configuration {
    /// <summary>
    /// Tokens a user writes into a stamp format or an issue reference format to have the tool
    /// supply something Revit holds.
    /// </summary>
    public static class OpeningMarkTokens {
        /// <summary>
        /// The serviced opening's Revit element id, as the plain integer Revit holds (<c>2599511</c>).
        /// Unique across the whole model.
        /// </summary>
        public const string ElementId = "<ElementId>";
    }
}
