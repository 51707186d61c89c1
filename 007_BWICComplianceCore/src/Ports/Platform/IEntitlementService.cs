using BWICCompliance.Core.Model.Licensing;

namespace BWICCompliance.Core.Ports.Platform
{
    /// <summary>
    /// What the current licence allows, asked before a job starts. Every answer comes back as a
    /// <see cref="Permission"/> or an allowance that carries its own reason and next step, so a
    /// refusal can be shown as it is.
    /// </summary>
    public interface IEntitlementService
    {
        /// <summary>Whether a scan may run on the project <paramref name="projectId"/> (null when it is not registered).</summary>
        Permission MayRunScan(string projectId);

        /// <summary>Whether the licence includes the feature named by <paramref name="featureKey"/> (one of <see cref="FeatureKeys"/>).</summary>
        Permission MayUseFeature(string featureKey);

        /// <summary>How many checks are left, or null when checks are not metered.</summary>
        int? RemainingChecks();

        /// <summary>How many of <paramref name="resultCount"/> results may be exported or written for the project.</summary>
        ExportAllowance AllowanceForExport(string projectId, int resultCount);

        /// <summary>The trial as it stands now, or null when the licence is not a trial.</summary>
        TrialState Trial { get; }
    }
}
