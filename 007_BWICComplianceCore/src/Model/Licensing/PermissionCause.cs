namespace BWICCompliance.Core.Model.Licensing {
    /// <summary>Why an action is not permitted under the licence.</summary>
    public enum PermissionCause {
        /// <summary>
        /// None is first and means permitted; every other value is a reason for refusal.
        /// </summary>
        None,
        NotLicensed,
        Expired,
        NotActive,
        NoSeat,
        WrongProject,
        TrialLimitReached,
        FeatureNotIncluded,
        ProjectNotRegistered,
        NotConfirmed,
        TrialExportLimitReached,
        /// <summary>The licence server answered and refused, for a reason this version does not name.</summary>
        ServerRefusal
    }
}
