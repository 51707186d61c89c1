using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Licensing;

namespace BWICCompliance.Core.Services
{
    // The bridge between the two licence models. It reads what the licence service signs now, and
    // what a legacy signature prepared earlier still carries, and both answer with an Entitlement.
    // Nothing downstream reads a claim name or a raw status string, so nothing downstream changes
    // for a second claim set.
    public static class EntitlementReader
    {
        /// <summary>
        /// A claim set with no subject is read as legacy, so a token without "sub" never gets the
        /// plan limits, project scope or features a full claim set carries.
        /// </summary>
        public static Entitlement Read(LicenceClaims claims, LicenceStatus fallbackStatus)
        {
            if (claims == null)
            {
                // A legacy token has no claim set, so status and validity stand in for the new
                // model and everything the new model adds is left unstated.
                return Entitlement.Legacy(fallbackStatus);
            }

            string subject = claims.Text("sub");
            if (string.IsNullOrWhiteSpace(subject))
            {
                return Entitlement.Legacy(fallbackStatus);
            }

            // The argument order must match the Entitlement constructor position by position; most
            // of the counts are int? and would not fail to compile if two were swapped.
            return new Entitlement(
                LicenceVocabulary.TypeOf(claims.Text("license_type")),
                StatusFrom(claims, fallbackStatus),
                claims.Text("license_id"),
                subject,
                claims.Text("email"),
                claims.Text("org_id"),
                claims.Text("project_id"),
                claims.Moment("nbf"),
                Expiry(claims),
                claims.Count("max_users"),
                claims.Count("users_used"),
                claims.Count("max_projects"),
                claims.Count("max_checks"),
                claims.Count("max_export_openings"),
                claims.Count("max_devices_per_user"),
                claims.Count("checks_used_total"),
                TrialStatusOf(claims),
                Copy(claims.ChecksUsed),
                Copy(claims.Features));
        }

        // The claim only stands where it is written. Where it is not, the status the caller
        // already ruled on stands, which is what a store that predates the claim delivers.
        private static LicenceStatus StatusFrom(LicenceClaims claims, LicenceStatus fallback)
        {
            return claims.Names("license_status")
                ? LicenceVocabulary.StatusOf(claims.Text("license_status"))
                : fallback;
        }

        private static TrialStatus TrialStatusOf(LicenceClaims claims)
        {
            string text = claims.Text("trial_status");
            return string.IsNullOrWhiteSpace(text)
                ? TrialStatus.Unknown
                : LicenceVocabulary.TrialStatusOf(text.Replace("_", string.Empty));
        }

        // A plan's own expiry wins; the token expiry is what is left for one that has none.
        private static DateTimeOffset? Expiry(LicenceClaims claims)
        {
            DateTimeOffset? validTo = claims.Moment("license_expires");
            return validTo.HasValue ? validTo : claims.Moment("exp");
        }

        private static IReadOnlyDictionary<string, T> Copy<T>(IReadOnlyDictionary<string, T> source)
        {
            // Ordinal because the keys are JSON names, which are exact and compare as such
            // everywhere else here.
            Dictionary<string, T> copy = new Dictionary<string, T>(StringComparer.Ordinal);
            // Writing by key means a repeated key keeps the last value instead of throwing.
            foreach (KeyValuePair<string, T> item in source)
            {
                copy[item.Key] = item.Value;
            }

            return copy;
        }
    }
}
