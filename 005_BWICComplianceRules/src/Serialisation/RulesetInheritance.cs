using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Rules;

namespace BWICCompliance.Rules.Serialisation
{
    /// <summary>
    /// Decides whether a derived ruleset <b>loosens</b> the ruleset named in its <c>extends</c>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>What is loose.</b> Settings that are not at least as strict as the parent's; a
    /// required datum of the parent's that is absent, treated more leniently when missing, or
    /// given a different or added condition; and a criterion of the parent's that is absent,
    /// compares something different, or treats missing data more leniently.
    /// </para>
    /// <para>
    /// <b>What is allowed.</b> A derived ruleset may tighten every one of those, drop a
    /// condition, and add new criteria. A difference in title or wording is not a looseness.
    /// </para>
    /// </remarks>
    public static class RulesetInheritance
    {
        /// <summary>
        /// Everything in <paramref name="derived"/> that is looser than
        /// <paramref name="parent"/>, one plain sentence each. Empty when the derived
        /// ruleset does not loosen the one it extends and may be loaded.
        /// </summary>
        public static IReadOnlyList<string> FindLoosenings(Ruleset parent, Ruleset derived)
        {
            if (parent == null) { throw new ArgumentNullException(nameof(parent)); }
            if (derived == null) { throw new ArgumentNullException(nameof(derived)); }

            var loosened = new List<string>();

            // What counts as strict for the settings is decided by IsAtLeastAsStrictAs, not here.
            if (!derived.Settings.IsAtLeastAsStrictAs(parent.Settings))
            {
                loosened.Add("The settings are looser than the parent's: a derived ruleset may tighten "
                           + "tolerance, confidence and the unbounded-direction policy, never relax them.");
            }

            // Only the parent's data is walked, so a datum that exists only in the derived ruleset
            // is never judged and is always allowed.
            foreach (var required in parent.RequiredData)
            {
                var derivedRequired = derived.RequirementFor(required.Field);
                if (derivedRequired == null)
                {
                    loosened.Add("'" + required.Field + "' is required by the parent and absent here.");
                    continue;
                }

                // With Skip 0, ReviewRequired 1 and anything else 2: Skip under a parent's
                // ReviewRequired is refused, and the reverse is allowed.
                if (Rank(derivedRequired.OnMissing) < Rank(required.OnMissing))
                {
                    loosened.Add($"'{required.Field}' is {derivedRequired.OnMissing} here and "
                               + $"{required.OnMissing} in the parent, which is a relaxation.");
                }

                // Compared even where the parent's requirement has no condition: adding one
                // makes an unconditional requirement conditional.
                var relaxed = Relaxes(required.AppliesWhen, derivedRequired.AppliesWhen);
                if (relaxed != null)
                {
                    loosened.Add("'" + required.Field + "' " + relaxed);
                }
            }

            foreach (var criterion in parent.Criteria)
            {
                // Ids match by ordinal comparison, and only the first criterion with that id in
                // the derived ruleset is compared.
                var same = Find(derived, criterion.Id);
                if (same == null)
                {
                    loosened.Add("Criterion '" + criterion.Id + "' is in the parent and missing here.");
                    continue;
                }

                // Redefining a criterion is how two projects end up thinking they use the same
                // rule. A derived ruleset may add criteria and may tighten; it keeps what each
                // inherited criterion <i>means</i>.
                if (same.Operator != criterion.Operator
                    || !string.Equals(same.ModelPath, criterion.ModelPath, StringComparison.Ordinal)
                    || !string.Equals(same.SystemPath, criterion.SystemPath, StringComparison.Ordinal))
                {
                    loosened.Add("Criterion '" + criterion.Id + "' compares something different from the parent's. "
                               + "A derived ruleset may add criteria and tighten them; redefining one is how two projects "
                               + "end up thinking they use the same rule.");
                }

                if (Rank(same.OnMissing) < Rank(criterion.OnMissing))
                {
                    loosened.Add($"Criterion '{criterion.Id}' treats missing data as {same.OnMissing}, "
                               + $"where the parent says {criterion.OnMissing}.");
                }
            }

            return loosened;
        }

        private static Criterion Find(Ruleset ruleset, string id)
        {
            foreach (var criterion in ruleset.Criteria)
            {
                if (string.Equals(criterion.Id, id, StringComparison.Ordinal))
                {
                    return criterion;
                }
            }

            return null;
        }

        /// <summary>Higher is stricter.</summary>
        private static int Rank(MissingBehaviour behaviour)
        {
            switch (behaviour)
            {
                case MissingBehaviour.ReviewRequired:
                {
                    return 1;
                }

                case MissingBehaviour.Skip:
                {
                    return 0;   // Skip: evaluates nothing, decides nothing.
                }

                default:
                {
                    // Any other value, including one added to the enum later, ranks as strictest.
                    return 2;
                }
            }
        }

        // A derived condition is a relaxation when the parent required the datum
        // unconditionally, or when it differs from the parent's condition. Dropping the
        // condition altogether is a tightening.
        private static string Relaxes(AppliesWhen parent, AppliesWhen derived)
        {
            // A condition that exists only in the parent and not here means it was dropped, which
            // requires the datum in more cases.
            if (derived == null)
            {
                return null;    // Tightening, or leaving a condition exactly as the parent had.
            }

            if (parent == null)
            {
                return "is required unconditionally by the parent and only when "
                       + derived.ModelPath + " is " + derived.ExpectedValue + " here, which is a relaxation.";
            }

            // The path must match exactly but the expected value ignores case, so "Yes" and "yes"
            // are the same condition.
            if (!string.Equals(parent.ModelPath, derived.ModelPath, StringComparison.Ordinal)
                || !string.Equals(parent.ExpectedValue, derived.ExpectedValue, StringComparison.OrdinalIgnoreCase))
            {
                return "carries a different condition from the parent's. A derived ruleset may drop a condition, "
                       + "never rewrite one.";
            }

            return null;
        }
    }
}
