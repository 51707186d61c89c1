namespace BWICCompliance.Core.Model.Rules {
    /// <summary>
    /// What a criterion concludes when a value it needs is not there. There is deliberately no
    /// "pass": a value nobody recorded never satisfies a documented limit.
    /// </summary>
    public enum MissingBehaviour {
        /// <summary>The check is left open for a person to decide. First, so an unset behaviour is the cautious one.</summary>
        ReviewRequired,
        /// <summary>The check is left open because the model lacks data it should have.</summary>
        InsufficientData,
        /// <summary>The check fails.</summary>
        Fail,
        /// <summary>The check decides nothing and is left open.</summary>
        Skip,
        /// <summary>The check does not apply, because the ruleset does not require the value.</summary>
        NotApplicable
    }
}
