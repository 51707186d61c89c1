/*
 * Gives the claim names read from a licence token as constants, so each claim is spelt once.
 */
namespace BWICCompliance.Core.Model.Licensing {
    /// <summary>The claim names a licence token carries.</summary>
    public static class LicenceClaimNames {
        /// <summary>
        /// sub is the standard JWT subject claim, which carries the user id here.
        /// </summary>
        public const string UserId = "sub";
        public const string UserEmail = "email";
        public const string OrganisationId = "org_id";
        /// <summary>
        /// The claim strings spell license, unlike the constant names; the strings must match what
        /// the token carries.
        /// </summary>
        public const string LicenceId = "license_id";
        public const string ProjectId = "project_id";
        public const string LicenceType = "license_type";
        public const string LicenceStatus = "license_status";
        /// <summary>
        /// nbf and exp are the standard JWT not-before and expiry times; the licence's own end is
        /// the separate license_expires claim.
        /// </summary>
        public const string StartsAt = "nbf";
        public const string TokenExpiresAt = "exp";
        public const string LicenceExpiresAt = "license_expires";
        public const string MaxUsers = "max_users";
        public const string UsersUsed = "users_used";
        public const string MaxProjects = "max_projects";
        public const string MaxChecks = "max_checks";
        public const string MaxOpeningsPerExport = "max_export_openings";
        public const string ChecksUsedTotal = "checks_used_total";
        public const string TrialStatus = "trial_status";
        public const string MaxDevicesPerUser = "max_devices_per_user";
        public const string ChecksUsed = "checks_used";
        public const string Features = "features";
    }
}
