using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Rules;

namespace BWICCompliance.Rules.Evaluation
{
    /// <summary>
    /// Runs a ruleset's criteria against a penetration and the system it was tested as.
    /// Applicability is decided first; a criterion that does not apply is recorded as such
    /// rather than as a pass, so an opening that needs no fire protection is said so plainly.
    /// </summary>
    public static class CriterionRunner
    {
        public static IReadOnlyList<CheckOutcome> Run(PenetrationAssessmentContext context,
            Penetration penetration, TestedSystem system, HostSpec hostSpec, ServiceSpec serviceSpec, Ruleset ruleset)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (system == null) throw new ArgumentNullException(nameof(system));
            if (ruleset == null) throw new ArgumentNullException(nameof(ruleset));

            var model = new ModelSubject(context, penetration);
            var subject = new SystemSubject(system, hostSpec, serviceSpec);
            // Sized for every criterion, although omitted criteria mean the list can end up
            // shorter.
            var outcomes = new List<CheckOutcome>(ruleset.Criteria.Count);

            foreach (Criterion criterion in ruleset.Criteria)
            {
                // Criteria that are flagged to be omitted drop out of the report entirely; the
                // others still go to RunOne, which records NotApplicable.
                if (criterion.OmitWhenNotApplicable && !Applicability.Holds(criterion.AppliesWhen, model))
                    continue;

                outcomes.Add(RunOne(criterion, model, subject, ruleset.Settings, hostSpec, serviceSpec));
            }
            return outcomes;
        }

        public static CheckOutcome RunOne(Criterion criterion, ModelSubject model, SystemSubject system,
            RulesetSettings settings, HostSpec hostSpec = null, ServiceSpec serviceSpec = null)
        {
            if (criterion == null) throw new ArgumentNullException(nameof(criterion));

            // Applicability is checked before any value is resolved, so paths that a
            // non-applicable criterion points at are never read.
            if (!Applicability.Holds(criterion.AppliesWhen, model))
                return CheckOutcome.NotApplicable(criterion.Id, criterion.Label,
                    Applicability.Explain(criterion.AppliesWhen, model), criterion.ReasonCode);

            CriterionValue modelValue = ValuePaths.ResolveModel(criterion.ModelPath, model);
            CriterionValue systemValue = ValuePaths.ResolveSystem(criterion.SystemPath, system);

            // The specification the system value came from — the host class a combustibility
            // question was answered against, or the service class a material taxonomy names — is
            // stamped on the verdict, because a rule that turns out to be wrong is corrected at
            // the row, and the report has to say which row it read.
            string specRowId = criterion.SystemPath.StartsWith("serviceSpec", StringComparison.Ordinal)
                ? serviceSpec?.Id
                : criterion.SystemPath.StartsWith("hostSpec", StringComparison.Ordinal)
                    ? hostSpec?.Id
                    : null;

            return CriterionEvaluator.Evaluate(criterion, modelValue, systemValue, settings, specRowId);
        }
    }
}
