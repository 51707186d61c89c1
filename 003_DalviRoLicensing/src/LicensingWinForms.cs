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
        Corporate
    }

    public enum LicenseStatus
    {
        Unlicensed,
        Licensed,
        Expired,
        Unconfirmed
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
