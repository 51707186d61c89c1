using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Model.Licensing {
    /// <summary>
    /// What a licence entitles its holder to, read from its verified claims: its type and status,
    /// its dates, the project it covers, its limits and its feature switches. A value the licence
    /// does not state is null.
    /// </summary>
    public sealed class Entitlement {
        /// <summary>Creates an entitlement; the argument order is the order the claims are read in.</summary>
        public Entitlement(
            LicenceType type,
            LicenceStatus status,
            string licenceId,
            string subject,
            string email,
            string organisationId,
            string projectId,
            DateTimeOffset? startsUtc,
            DateTimeOffset? expiresUtc,
            int? maxUsers,
            int? usersUsed,
            int? maxProjects,
            int? maxChecks,
            int? maxOpeningsPerExport,
            int? maxDevicesPerUser,
            int? checksUsedTotal,
            TrialStatus trialStatus,
            IReadOnlyDictionary<string, int> checksUsed,
            IReadOnlyDictionary<string, bool> features) {
            Type = type;
            Status = status;
            LicenceId = licenceId;
            Subject = subject;
            Email = email;
            OrganisationId = organisationId;
            ProjectId = projectId;
            StartsUtc = startsUtc;
            ExpiresUtc = expiresUtc;
            MaxUsers = maxUsers;
            UsersUsed = usersUsed;
            MaxProjects = maxProjects;
            MaxChecks = maxChecks;
            MaxOpeningsPerExport = maxOpeningsPerExport;
            MaxDevicesPerUser = maxDevicesPerUser;
            ChecksUsedTotal = checksUsedTotal;
            TrialStatus = trialStatus;
            ChecksUsed = checksUsed ?? new Dictionary<string, int>(StringComparer.Ordinal);
            Features = features ?? new Dictionary<string, bool>(StringComparer.Ordinal);
        }

        /// <summary>
        /// A licence read without a claim set: only the status the licensing service ruled on, and
        /// nothing the claims would add — no project, no limits, no feature switches.
        /// </summary>
        public static Entitlement Legacy(LicenceStatus status) => new Entitlement(
            LicenceType.Unknown, status, null, null, null, null, null, null, null,
            null, null, null, null, null, null, null, TrialStatus.Unknown, null, null);

        /// <summary>The kind of licence.</summary>
        public LicenceType Type { get; }

        /// <summary>The licence's status.</summary>
        public LicenceStatus Status { get; }

        /// <summary>The licence's id.</summary>
        public string LicenceId { get; }

        /// <summary>The user the licence was issued to.</summary>
        public string Subject { get; }

        /// <summary>That user's e-mail address.</summary>
        public string Email { get; }

        /// <summary>The organisation the licence belongs to.</summary>
        public string OrganisationId { get; }

        /// <summary>The one project the licence covers, or null when it covers any.</summary>
        public string ProjectId { get; }

        /// <summary>When the licence starts.</summary>
        public DateTimeOffset? StartsUtc { get; }

        /// <summary>When the licence ends.</summary>
        public DateTimeOffset? ExpiresUtc { get; }

        /// <summary>How many users it allows.</summary>
        public int? MaxUsers { get; }

        /// <summary>How many users it has.</summary>
        public int? UsersUsed { get; }

        /// <summary>How many projects it allows.</summary>
        public int? MaxProjects { get; }

        /// <summary>How many Scan Model runs it allows in all.</summary>
        public int? MaxChecks { get; }

        /// <summary>How many openings one export may carry.</summary>
        public int? MaxOpeningsPerExport { get; }

        /// <summary>How many devices each user may activate.</summary>
        public int? MaxDevicesPerUser { get; }

        /// <summary>How many Scan Model runs have been used in all.</summary>
        public int? ChecksUsedTotal { get; }

        /// <summary>Where a trial stands, as the licence states it.</summary>
        public TrialStatus TrialStatus { get; }

        /// <summary>The Scan Model runs used, by project.</summary>
        public IReadOnlyDictionary<string, int> ChecksUsed { get; }

        /// <summary>Features the licence switches on or off, by key. Never null.</summary>
        public IReadOnlyDictionary<string, bool> Features { get; }
    }
}
