namespace BWICCompliance.Core.Model.Licensing {
    /// <summary>
    /// The licence server's answer to a metered use: granted, refused with a cause, or never
    /// reached. Only a granted answer allows the use.
    /// </summary>
    public sealed class UsageAnswer {
        private UsageAnswer(bool isGranted, bool isReachable, PermissionCause cause, string message) {
            IsGranted = isGranted;
            IsReachable = isReachable;
            Cause = cause;
            Message = message ?? string.Empty;
        }

        /// <summary>Whether the use was granted.</summary>
        public bool IsGranted { get; }

        /// <summary>Whether the server answered at all.</summary>
        public bool IsReachable { get; }

        /// <summary>Why a reached server refused; <see cref="PermissionCause.None"/> otherwise.</summary>
        public PermissionCause Cause { get; }

        /// <summary>What the server or the connection said.</summary>
        public string Message { get; }

        /// <summary>The server granted the use.</summary>
        public static UsageAnswer Granted() => new UsageAnswer(true, true, PermissionCause.None, string.Empty);

        /// <summary>The server answered and refused, for <paramref name="cause"/>.</summary>
        public static UsageAnswer Refused(PermissionCause cause, string message) {
            // A refusal always names a cause, so None is read as not licensed.
            return new UsageAnswer(false, true, cause == PermissionCause.None ? PermissionCause.NotLicensed : cause, message);
        }

        /// <summary>No answer arrived. The use is not granted, and no cause is named.</summary>
        public static UsageAnswer Unreachable(string message) => new UsageAnswer(false, false, PermissionCause.None, message);
    }
}
