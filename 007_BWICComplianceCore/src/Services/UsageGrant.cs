using System;
using BWICCompliance.Core.Model.Licensing;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// The answer to asking for one counted use: granted, with what is needed to give it back, or
    /// refused, with why. Made only by <see cref="MeteredUsage"/>, which also takes it back.
    /// </summary>
    public sealed class UsageGrant
    {
        private UsageGrant(Permission permission, bool isMetered, string projectId, string consumptionId)
        {
            Permission = permission;
            IsMetered = isMetered;
            ProjectId = projectId;
            ConsumptionId = consumptionId;
        }

        /// <summary>True when the use may go ahead.</summary>
        public bool IsGranted => Permission.IsAllowed;

        /// <summary>The licence's answer: allowed, or refused with its cause, reason and next step.</summary>
        public Permission Permission { get; }

        /// <summary>
        /// True when the use was counted against the licence's allowance, and so has to be given
        /// back if it does not happen.
        /// </summary>
        public bool IsMetered { get; }

        /// <summary>The project the use was counted against, or null.</summary>
        public string ProjectId { get; }

        /// <summary>The id the use was counted under, or null when nothing was counted.</summary>
        public string ConsumptionId { get; }

        /// <summary>A use the licence allows without counting it.</summary>
        internal static UsageGrant Unmetered(string projectId) =>
            new UsageGrant(Permission.Allowed(), false, projectId, null);

        /// <summary>A use counted under <paramref name="consumptionId"/>.</summary>
        internal static UsageGrant Counted(string projectId, string consumptionId)
        {
            if (string.IsNullOrWhiteSpace(consumptionId))
            {
                throw new ArgumentException("A counted use needs the id it was counted under.", nameof(consumptionId));
            }

            return new UsageGrant(Permission.Allowed(), true, projectId, consumptionId);
        }

        /// <summary>A use refused for the reason <paramref name="permission"/> gives.</summary>
        internal static UsageGrant Refused(Permission permission)
        {
            if (permission == null)
            {
                throw new ArgumentNullException(nameof(permission));
            }

            if (permission.IsAllowed)
            {
                throw new ArgumentException("A refusal needs a permission that refuses.", nameof(permission));
            }

            return new UsageGrant(permission, false, null, null);
        }
    }
}
