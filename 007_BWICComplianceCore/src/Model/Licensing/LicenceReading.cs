namespace BWICCompliance.Core.Model.Licensing {
    /// <summary>
    /// One reading of the licence on this device, in the core's words: whether it is available,
    /// what its verified claims say, and the message that came with it.
    /// </summary>
    /// <remarks>
    /// A reading is made only through the four factories, so nothing reads as licensed unless the
    /// licensing service said so on a token it verified.
    /// </remarks>
    public sealed class LicenceReading {
        private LicenceReading(LicenceAvailability availability, LicenceClaims claims, string message) {
            Availability = availability;
            Claims = claims;
            Message = message ?? string.Empty;
        }

        /// <summary>Whether a licence is available on this device.</summary>
        public LicenceAvailability Availability { get; }

        /// <summary>The licence's verified claims, or null when there are none.</summary>
        public LicenceClaims Claims { get; }

        /// <summary>What the licensing service said.</summary>
        public string Message { get; }

        /// <summary>Nothing has been activated on this device.</summary>
        public static LicenceReading NotActivated(string message)
            => new LicenceReading(LicenceAvailability.NotActivated, null, message);

        /// <summary>A verified licence is in force, with its claims.</summary>
        public static LicenceReading Licensed(LicenceClaims claims, string message)
            => new LicenceReading(LicenceAvailability.Licensed, claims, message);

        /// <summary>The licence has expired; its claims are kept so its allowance can still be shown.</summary>
        public static LicenceReading Expired(string message, LicenceClaims claims)
            => new LicenceReading(LicenceAvailability.Expired, claims, message);

        /// <summary>The licence could not be confirmed, so nothing it would allow is allowed.</summary>
        public static LicenceReading Unconfirmed(string message)
            => new LicenceReading(LicenceAvailability.Unconfirmed, null, message);
    }
}
