using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Assessment;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// What a compliance run was made against: the ruleset, the versions stamped on its results,
    /// how many openings re-used an earlier outcome, and what the project accepted. The register,
    /// the schedule and the record carry it so each can say what its figures rest on.
    /// </summary>
    public sealed class RunContext
    {
        /// <summary>
        /// No context: nothing is known about the run. Stands in wherever a context is missing, so
        /// readers never meet a null one.
        /// </summary>
        public static RunContext None { get; } = new RunContext(null, null, 0, null);

        /// <summary>Creates the context of one run.</summary>
        /// <param name="rulesetReference">The ruleset as "id@version", or null when none is known.</param>
        /// <param name="versions">The versions stamped on the run's results, or null.</param>
        /// <param name="reusedCount">How many openings re-used the outcome of an identical configuration.</param>
        /// <param name="acceptance">What the project accepted for the run, or null when it was not recorded.</param>
        public RunContext(string rulesetReference, VersionStamp versions, int reusedCount, AssessmentSettings acceptance)
        {
            RulesetReference = rulesetReference;
            Versions = versions;
            // A negative count has no meaning; it reads as none re-used.
            ReusedCount = reusedCount < 0 ? 0 : reusedCount;
            Acceptance = acceptance;
        }

        /// <summary>The ruleset the run was assessed against, or null when none is known.</summary>
        public string RulesetReference { get; }

        /// <summary>The plugin, ruleset and library versions behind the results, or null.</summary>
        public VersionStamp Versions { get; }

        /// <summary>How many openings re-used the outcome of an identical configuration.</summary>
        public int ReusedCount { get; }

        /// <summary>The project's assessment settings the run applied, or null.</summary>
        public AssessmentSettings Acceptance { get; }
    }
}
