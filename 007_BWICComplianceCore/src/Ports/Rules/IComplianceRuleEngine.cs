using System.Collections.Generic;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Rules;

namespace BWICCompliance.Core.Ports.Rules
{
    /// <summary>
    /// Assesses one opening against a ruleset and the tested systems it could be matched to.
    /// </summary>
    public interface IComplianceRuleEngine
    {
        /// <summary>
        /// The opening-level result for <paramref name="context"/>, matched against
        /// <paramref name="candidates"/> under <paramref name="ruleset"/>.
        /// </summary>
        ComplianceResult Evaluate(
            PenetrationAssessmentContext context,
            IReadOnlyList<TestedSystem> candidates,
            Ruleset ruleset);
    }
}
