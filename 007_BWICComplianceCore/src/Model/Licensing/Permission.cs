namespace BWICCompliance.Core.Model.Licensing {
    /// <summary>
    /// Whether the licence allows something, and when it does not, why and what to do about it,
    /// in words a user can act on.
    /// </summary>
    public sealed class Permission {
        private static readonly Permission Granted = new Permission(PermissionCause.None, string.Empty, string.Empty);

        private Permission(PermissionCause cause, string reason, string nextStep) {
            Cause = cause;
            Reason = reason ?? string.Empty;
            NextStep = nextStep ?? string.Empty;
        }

        /// <summary>Why it is refused; <see cref="PermissionCause.None"/> when it is allowed.</summary>
        public PermissionCause Cause { get; }

        /// <summary>Whether it is allowed.</summary>
        public bool IsAllowed => Cause == PermissionCause.None;

        /// <summary>Why it is refused, in a sentence; empty when it is allowed.</summary>
        public string Reason { get; }

        /// <summary>What the user can do about a refusal; empty when it is allowed.</summary>
        public string NextStep { get; }

        /// <summary>It is allowed.</summary>
        public static Permission Allowed() => Granted;

        /// <summary>
        /// It is refused, for <paramref name="cause"/>. A refusal always carries a cause, so
        /// <see cref="PermissionCause.None"/> is read as not licensed rather than as allowed.
        /// </summary>
        public static Permission Refused(PermissionCause cause, string reason, string nextStep) {
            return new Permission(cause == PermissionCause.None ? PermissionCause.NotLicensed : cause, reason, nextStep);
        }
    }
}
