namespace DalviRo.Licensing
{
    /// <summary>The licence server's answer to a trial request, and the licence state after it.</summary>
    public sealed class TrialResult
    {
        internal TrialResult(TrialResultCode code, LicenseState state, string message)
        {
            Code = code;
            State = state;
            Message = message;
        }

        /// <summary>The server's decision; ServerError also when it could not be reached.</summary>
        public TrialResultCode Code { get; }

        /// <summary>The licence state on this machine after the answer.</summary>
        public LicenseState State { get; }

        /// <summary>Whether a trial licence is now in force on this machine.</summary>
        public bool IsLicensed => State != null && State.IsLicensed;

        /// <summary>What happened, in words for the user.</summary>
        public string Message { get; }
    }
}
