using System;

namespace DalviRo.Licensing
{
    /// <summary>
    /// What the licence client knows about this machine's licence at one moment. Only the client
    /// makes one, and it is licensed only when a stored token passed <see cref="TokenValidator"/>
    /// and was confirmed by the server within the offline grace.
    /// </summary>
    public sealed class LicenseState
    {
        internal LicenseState(
            LicenseStatus status, string message, LicenseTier tier = LicenseTier.Unknown, TokenClaims claims = null,
            DateTimeOffset? expiresAt = null, bool isWithinGrace = false, string stored = null,
            int? activationsUsed = null, int? activationsAllowed = null, string serverMessage = null, string warning = null)
        {
            Status = status;
            Message = message;
            Tier = tier;
            Claims = claims;
            ExpiresAt = expiresAt;
            IsWithinGrace = isWithinGrace;
            Stored = stored;
            ActivationsUsed = activationsUsed;
            ActivationsAllowed = activationsAllowed;
            ServerMessage = serverMessage;
            Warning = warning;
        }

        /// <summary>Where the licence stands.</summary>
        public LicenseStatus Status { get; }

        /// <summary>Whether the product may run: a valid token, confirmed within the offline grace.</summary>
        public bool IsLicensed => Status == LicenseStatus.Licensed;

        /// <summary>The licence type the valid token names; Unknown otherwise.</summary>
        public LicenseTier Tier { get; }

        /// <summary>What the state means, in words for the user.</summary>
        public string Message { get; }

        /// <summary>The licence server's own words from the answer this state came from; null when none.</summary>
        public string ServerMessage { get; }

        /// <summary>Something the user should know besides the status, such as an unreachable server; null when none.</summary>
        public string Warning { get; }

        /// <summary>The signed token's claims; null when no token passed its signature and claim checks.</summary>
        public TokenClaims Claims { get; }

        /// <summary>Whether the server confirmed the licence within the offline grace.</summary>
        public bool IsWithinGrace { get; }

        /// <summary>The text of the licence file on this machine; null when there is none.</summary>
        public string Stored { get; }

        /// <summary>The plan in a few words, such as "Professional licence".</summary>
        public string PlanText
        {
            get
            {
                var plan = Tier == LicenseTier.Unknown ? "Licence" : Tier.ToString().Replace('_', ' ') + " licence";
                switch (Status)
                {
                    case LicenseStatus.Licensed: return plan;
                    case LicenseStatus.Unconfirmed: return plan + ", not confirmed";
                    case LicenseStatus.Expired: return "Expired licence";
                    default: return "No licence";
                }
            }
        }

        /// <summary>Activations in use on this licence, as the server last said; null when unknown.</summary>
        public int? ActivationsUsed { get; }

        /// <summary>Activations this licence allows, as the server last said; null when unknown.</summary>
        public int? ActivationsAllowed { get; }

        /// <summary>When the token expires; null when no token states it.</summary>
        public DateTimeOffset? ExpiresAt { get; }

        /// <summary>The same state with the words of a later answer; the status is unchanged.</summary>
        internal LicenseState With(string message = null, string serverMessage = null, string warning = null)
        {
            return new LicenseState(
                Status, message ?? Message, Tier, Claims, ExpiresAt, IsWithinGrace, Stored,
                ActivationsUsed, ActivationsAllowed, serverMessage ?? ServerMessage, warning ?? Warning);
        }
    }
}
