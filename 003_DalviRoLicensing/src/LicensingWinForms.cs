namespace DalviRo.Licensing
{
    /// <summary>
    /// Names are matched against the licence type text, so renaming a member changes which tokens
    /// map to it.
    /// </summary>
    public enum LicenseTier
    {
        /// <summary>
        /// Unknown is the default and the fallback for unrecognised types.
        /// </summary>
        Unknown,
        Trial,
        Standard,
        Professional,
        Enterprise,
        Project,
        Individual,
        Team,
        MultiUser,
        Business,
        Corporate,
        Internal,
        Custom,
        Dev,
        Dev_Support,
        Verified,
        Certified
    }

    public enum LicenseStatus
    {
        Unlicensed,
        Licensed,
        Expired,
        /// <summary>
        /// A valid token the licence server has not confirmed within the offline grace.
        /// </summary>
        Unconfirmed,
        /// <summary>
        /// The stored licence could not be read at all; the state's warning says why.
        /// </summary>
        InternalError
    }

    public enum TrialResultCode
    {
        Issued,
        TrialAlreadyUsed,
        TrialAlreadyUsedOnThisDevice,
        NoTrialPlan,
        DisposableEmail,
        BadRequest,
        ServerError
    }
}
