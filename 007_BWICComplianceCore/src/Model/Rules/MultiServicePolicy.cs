namespace BWICCompliance.Core.Model.Rules {
    /// <summary>What an opening carrying more than one service means for its assessment.</summary>
    public enum MultiServicePolicy {
        /// <summary>Each service is checked against the tested system on its own, and the number of services is reported.</summary>
        Diagnostic,
        /// <summary>An opening with more than one service always goes to a person, whatever its checks say.</summary>
        HumanReviewAlways
    }
}
