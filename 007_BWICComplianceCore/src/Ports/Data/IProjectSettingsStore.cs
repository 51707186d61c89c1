using BWICCompliance.Core.Configuration;

namespace BWICCompliance.Core.Ports.Data
{
    /// <summary>
    /// Each project's settings, keyed by the project. A project with nothing saved reads the
    /// defaults; a saved file that cannot be used is refused rather than silently replaced.
    /// </summary>
    public interface IProjectSettingsStore
    {
        /// <summary>How the project recognises its BWIC openings.</summary>
        BwicDetectionSettings LoadDetectionSettings(string projectKey);

        void SaveDetectionSettings(string projectKey, BwicDetectionSettings settings);

        /// <summary>
        /// The thresholds the intersection tests measure by. Kept apart from the detection settings,
        /// so that tuning how services are measured never rewrites how openings are recognised, and
        /// a damaged file of one never takes the other with it.
        /// </summary>
        IntersectionSettings LoadIntersectionSettings(string projectKey);

        void SaveIntersectionSettings(string projectKey, IntersectionSettings settings);

        /// <summary>Which models and openings a scan reads.</summary>
        ScanScopeSettings LoadScanScope(string projectKey);

        void SaveScanScope(string projectKey, ScanScopeSettings scope);

        /// <summary>Which model parameters hold fire ratings, thicknesses and materials.</summary>
        ParameterMappingSettings LoadParameterMappings(string projectKey);

        void SaveParameterMappings(string projectKey, ParameterMappingSettings mappings);

        /// <summary>Which results are written back to the model, and into which parameters.</summary>
        ParameterWriteSettings LoadParameterWriteSettings(string projectKey);

        void SaveParameterWriteSettings(string projectKey, ParameterWriteSettings settings);

        /// <summary>How services are told apart by material, type and form.</summary>
        ServiceClassificationSettings LoadServiceClassification(string projectKey);

        void SaveServiceClassification(string projectKey, ServiceClassificationSettings settings);

        /// <summary>What the project accepts when openings are assessed.</summary>
        AssessmentSettings LoadAssessmentSettings(string projectKey);

        void SaveAssessmentSettings(string projectKey, AssessmentSettings settings);

        /// <summary>Which package each opening belongs to.</summary>
        PackageMappingSettings LoadPackageMappings(string projectKey);

        void SavePackageMappings(string projectKey, PackageMappingSettings settings);

        /// <summary>Whether the project has saved detection settings of its own.</summary>
        bool HasSettings(string projectKey);

        /// <summary>The file a person edits to change the project's detection settings.</summary>
        string DescribeLocation(string projectKey);

        /// <summary>The folder that holds the project's settings files.</summary>
        string DescribeFolder(string projectKey);
    }
}
