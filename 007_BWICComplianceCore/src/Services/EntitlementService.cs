using System;
using BWICCompliance.Core.Model.Licensing;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// The licence as the commands ask about it: whether a scan, a feature or an export is allowed,
    /// how many checks are left and where a trial stands. Each answer reads the licence afresh and
    /// asks the clock for now, so an activation or refresh takes effect on the next question.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Nothing is allowed unless the reading says the licence is in force. A reading that is not
    /// activated, expired or unconfirmed refuses with its own cause before any claim is looked at,
    /// and a licensed reading is then held to its claims by <see cref="EntitlementPolicy"/>.
    /// </para>
    /// </remarks>
    public sealed class EntitlementService : IEntitlementService, ILicenceIdentity
    {
        private readonly Func<LicenceReading> _read;
        private readonly IClock _clock;

        /// <summary>Creates the service.</summary>
        /// <param name="read">Reads the licence on this machine as it stands now.</param>
        /// <param name="clock">Says what now is, for every date the licence states.</param>
        public EntitlementService(Func<LicenceReading> read, IClock clock)
        {
            _read = read ?? throw new ArgumentNullException(nameof(read));
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        }

        /// <summary>
        /// Where the trial stands, or null outside a trial. An expired trial is still described, so
        /// the user sees what it covered when it stopped.
        /// </summary>
        public TrialState Trial
        {
            get
            {
                Entitlement entitlement = Described(_read());
                return entitlement == null ? null : EntitlementPolicy.TrialStateOf(entitlement, _clock.UtcNow);
            }
        }

        /// <summary>Whether Scan Model may run on the project registered as <paramref name="projectId"/>.</summary>
        public Permission MayRunScan(string projectId)
        {
            LicenceReading reading = _read();
            Permission standing = Standing(reading);
            if (!standing.IsAllowed)
            {
                return standing;
            }

            return EntitlementPolicy.MayRunScan(Granted(reading), projectId, _clock.UtcNow);
        }

        /// <summary>Whether the licence includes <paramref name="featureKey"/>.</summary>
        public Permission MayUseFeature(string featureKey)
        {
            LicenceReading reading = _read();
            Permission standing = Standing(reading);
            if (!standing.IsAllowed)
            {
                return standing;
            }

            return EntitlementPolicy.MayUseFeature(Granted(reading), featureKey, _clock.UtcNow);
        }

        /// <summary>
        /// The Scan Model runs left, or null when the licence does not count them. Read from what
        /// the licence states, whether or not it is in force now.
        /// </summary>
        public int? RemainingChecks()
        {
            Entitlement entitlement = Described(_read());
            return entitlement == null ? null : EntitlementPolicy.RemainingChecks(entitlement);
        }

        /// <summary>
        /// How many of <paramref name="requested"/> openings may be taken out of the model for the
        /// project registered as <paramref name="projectId"/>.
        /// </summary>
        public ExportAllowance AllowanceForExport(string projectId, int requested)
        {
            LicenceReading reading = _read();
            Permission standing = Standing(reading);
            if (!standing.IsAllowed)
            {
                return ExportAllowance.Refused(standing, requested < 0 ? 0 : requested);
            }

            return EntitlementPolicy.ForExport(Granted(reading), projectId, requested, _clock.UtcNow);
        }

        /// <summary>
        /// Whether the reading puts a licence in force. Only a licensed reading does; every other
        /// one refuses here with its own cause, whatever its claims say.
        /// </summary>
        private static Permission Standing(LicenceReading reading)
        {
            if (reading == null)
            {
                return Permission.Refused(
                    PermissionCause.NotLicensed,
                    "The licence on this machine could not be read.",
                    "Open Help to see the licence, and activate it again if it is missing.");
            }

            switch (reading.Availability)
            {
                case LicenceAvailability.Licensed:
                    return Permission.Allowed();

                case LicenceAvailability.Expired:
                    return Permission.Refused(
                        PermissionCause.Expired,
                        Said(reading, "This licence has expired."),
                        "Renew it, then use Refresh in Help.");

                case LicenceAvailability.Unconfirmed:
                    return Permission.Refused(
                        PermissionCause.NotConfirmed,
                        Said(reading, "The licence could not be confirmed with the licence server."),
                        "Connect to the internet and use Refresh in Help.");

                default:
                    // NotActivated, and anything this version does not recognise, fails closed.
                    return Permission.Refused(
                        PermissionCause.NotLicensed,
                        Said(reading, "This copy of BWIC Compliance has not been activated."),
                        "Start a trial or activate a licence key from Help.");
            }
        }

        /// <summary>The entitlement of a reading already found to be in force.</summary>
        private static Entitlement Granted(LicenceReading reading)
        {
            return EntitlementReader.Read(reading.Claims, LicenceStatus.Active);
        }

        /// <summary>
        /// What the licence states, for describing it: the claims of a licensed or expired reading,
        /// or null when the reading carries none. Never used to allow anything.
        /// </summary>
        private static Entitlement Described(LicenceReading reading)
        {
            if (reading == null)
            {
                return null;
            }

            switch (reading.Availability)
            {
                case LicenceAvailability.Licensed:
                    return EntitlementReader.Read(reading.Claims, LicenceStatus.Active);

                case LicenceAvailability.Expired:
                    return reading.Claims == null ? null : EntitlementReader.Read(reading.Claims, LicenceStatus.Expired);

                default:
                    return null;
            }
        }

        private static string Said(LicenceReading reading, string fallback)
        {
            return string.IsNullOrWhiteSpace(reading.Message) ? fallback : reading.Message.Trim();
        }
    }
}
