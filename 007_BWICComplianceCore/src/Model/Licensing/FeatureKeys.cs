/*
 * Holds the feature names a licence can include as string constants, so every check for a feature
 * uses one shared spelling.
 */
namespace BWICCompliance.Core.Model.Licensing {
    /// <summary>The feature names a licence may include.</summary>
    public static class FeatureKeys {
        public const string AnnularGap = "annularGap";
        public const string MinimumClearance = "minimumClearance";
        public const string GreatestFill = "greatestFill";
        public const string TestedDetails = "testedDetails";
        public const string ExcelExport = "excelExport";
        public const string FormaIssues = "formaIssues";
        public const string AdvancedReporting = "advancedReporting";
    }
}
