using System.Collections.Generic;
using BWICCompliance.Core.Model.Rules;

namespace BWICCompliance.Core.Ports.Rules
{
    /// <summary>
    /// The rulesets the add-in can assess against, and what was refused when they were loaded.
    /// </summary>
    public interface IRulesetProvider
    {
        /// <summary>Every ruleset found, loaded or refused, with the reason for a refusal.</summary>
        IReadOnlyList<RulesetDescriptor> List();

        /// <summary>
        /// The ruleset <paramref name="rulesetId"/> at <paramref name="version"/>, or its latest
        /// version when none is given. Throws <see cref="System.InvalidOperationException"/> when it
        /// is not available.
        /// </summary>
        Ruleset Get(string rulesetId, string version = null);

        /// <summary>The hash that identifies the content of <paramref name="ruleset"/>.</summary>
        string HashOf(Ruleset ruleset);
    }
}
