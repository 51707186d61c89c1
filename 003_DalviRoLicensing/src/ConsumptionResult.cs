namespace DalviRo.Licensing
{
    /// <summary>
    /// The licence server's answer to booking (or releasing) usage against the allowance: granted,
    /// refused, or not reached at all.
    /// </summary>
    public sealed class ConsumptionResult
    {
        internal ConsumptionResult(bool wasGranted, bool wasReached, LicenseState state, string message, LicenseResultCode code)
        {
            WasGranted = wasGranted;
            WasReached = wasReached;
            State = state;
            Message = message;
            Code = code;
        }

        /// <summary>Whether the server granted it and returned a licence that holds.</summary>
        public bool WasGranted { get; }

        /// <summary>Whether the server answered at all.</summary>
        public bool WasReached { get; }

        /// <summary>The licence state after the answer.</summary>
        public LicenseState State { get; }

        /// <summary>What happened, in words for the user.</summary>
        public string Message { get; }

        /// <summary>Success when granted; otherwise why the server refused (ServerError when unreached).</summary>
        public LicenseResultCode Code { get; }
    }
}
