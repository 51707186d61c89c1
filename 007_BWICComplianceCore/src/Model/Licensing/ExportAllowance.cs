namespace BWICCompliance.Core.Model.Licensing {
    /// <summary>
    /// How many of a register's openings the licence lets one export or write carry: all of
    /// them, the first so many, or none.
    /// </summary>
    public sealed class ExportAllowance {
        private ExportAllowance(Permission permission, int requested, int granted, int? limit) {
            Permission = permission;
            Requested = requested < 0 ? 0 : requested;
            Granted = granted < 0 ? 0 : granted;
            Limit = limit;
        }

        /// <summary>Whether the export is allowed at all, and why not when it is not.</summary>
        public Permission Permission { get; }

        /// <summary>How many openings were asked for.</summary>
        public int Requested { get; }

        /// <summary>How many of them may be carried; none when refused.</summary>
        public int Granted { get; }

        /// <summary>The licence's cap on openings per export, or null when it sets none.</summary>
        public int? Limit { get; }

        /// <summary>Whether an allowed export carries fewer openings than were asked for.</summary>
        public bool IsTruncated => Permission.IsAllowed && Granted < Requested;

        /// <summary>Refused: nothing may be carried.</summary>
        public static ExportAllowance Refused(Permission permission, int requested) {
            // An allowed permission is not a refusal; it is read as refused for no stated cause.
            Permission refusal = permission != null && !permission.IsAllowed
                ? permission
                : Permission.Refused(PermissionCause.NotLicensed, "The export was refused.", "See Help.");
            return new ExportAllowance(refusal, requested, 0, null);
        }

        /// <summary>Allowed in full; the licence sets no cap.</summary>
        public static ExportAllowance Unmetered(int requested) => new ExportAllowance(Permission.Allowed(), requested, requested, null);

        /// <summary>Allowed in full; the request is within the cap of <paramref name="limit"/>.</summary>
        public static ExportAllowance Whole(int requested, int limit) => new ExportAllowance(Permission.Allowed(), requested, requested, limit);

        /// <summary>Allowed for the first <paramref name="limit"/> of the openings asked for.</summary>
        public static ExportAllowance Partial(int requested, int limit) {
            int granted = limit < requested ? limit : requested;
            return new ExportAllowance(Permission.Allowed(), requested, granted, limit);
        }
    }
}
