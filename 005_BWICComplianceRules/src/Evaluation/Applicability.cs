using System;
using BWICCompliance.Core.Model.Rules;

namespace BWICCompliance.Rules.Evaluation
{
    /// <summary>
    /// Decides whether a criterion applies to one matched candidate, and says why when it does not.
    /// </summary>
    public static class Applicability
    {
        /// <summary>
        /// Evaluates an applicability condition against a model.
        ///
        /// Honest rather than strict about an unknown input: when the model leaves the predicate's
        /// subject unestablished the criterion STILL APPLIES, because abstaining on the check is
        /// right and silently skipping it or sparing the candidate is not.
        /// </summary>
        public static bool Holds(AppliesWhen condition, ModelSubject model)
        {
            if (condition == null) return true;
            if (model == null) throw new ArgumentNullException(nameof(model));

            var actual = ValuePaths.ResolveModel(condition.ModelPath, model);

            // A missing value means the criterion applies, so the check is made and left to
            // abstain rather than being skipped.
            if (actual.IsMissing) return true;

            // This falls back to the display form when the value has no text form; the comparison
            // then ignores case and surrounding spaces.
            var text = actual.Text ?? actual.Display;

            return string.Equals(text.Trim(), condition.ExpectedValue.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The words shown for a criterion that has been excluded on account of its condition.
        /// </summary>
        public static string Explain(AppliesWhen condition, ModelSubject model)
        {
            if (condition == null) throw new ArgumentNullException(nameof(condition));

            // A reason written by the author of the condition takes precedence over the generated
            // sentence.
            if (condition.Because != null) return condition.Because;

            var actual = ValuePaths.ResolveModel(condition.ModelPath, model);

            return "Does not apply: " + condition.ModelPath + " is "
                + (actual.IsMissing ? "not established" : actual.Display)
                + ", not " + condition.ExpectedValue + ".";
        }
    }
}
