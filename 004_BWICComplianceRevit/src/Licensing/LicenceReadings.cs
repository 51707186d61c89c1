using System;
using System.Collections.Generic;

using DalviRo.Licensing;

using BWICCompliance.Core.Model.Licensing;

namespace BWICCompliance.Revit.Licensing;

/// <summary>
/// The licensing vendor's answers, restated in the core's own words, so one
/// place says which code means what.
/// </summary>
public static class LicenceReadings
{
    /// <summary>One licensing answer about this device, in the core's words.</summary>
    public static LicenceReading From(LicenseState state)
    {
        // A null state reads as not activated.
        if (state == null)
        {
            return LicenceReading.NotActivated("This copy of the add-in has not been activated yet.");
        }

        // IsLicensed is tested before Status, so a licensed state never reaches the switch.
        if (state.IsLicensed)
        {
            return LicenceReading.Licensed(Claims(state.Claims), state.Message);
        }

        switch (state.Status)
        {
            case LicenseStatus.Expired:
                // Its allowance is still shown: what it covered and what it was
                // left with when it stopped.
                return LicenceReading.Expired(state.Message, Claims(state.Claims));
            // Once offline grace has run out, the reading is unconfirmed rather than refused.
            case LicenseStatus.Unconfirmed:
                return LicenceReading.Unconfirmed(state.Message);
            case LicenseStatus.InternalError:
                // The library's own word for "its data could not be read";
                // the warning says more when there is one.
                return LicenceReading.Unconfirmed(
                    string.IsNullOrWhiteSpace(state.Warning) ? state.Message : state.Warning);
            // Every other status, including values this switch does not list, reads as not
            // activated.
            default:
                return LicenceReading.NotActivated(state.Message);
        }
    }

    /// <summary>The licence's signed claims, in the core's shape. Null when there are none.</summary>
    public static LicenceClaims Claims(TokenClaims claims)
    {
        if (claims == null)
        {
            return null;
        }

        // Only the "checks_used" number map goes through Counts. The other maps are passed on as
        // they are.
        return new LicenceClaims(
            claims.Strings,
            claims.Numbers,
            claims.Flags,
            Counts(claims.NumberMap("checks_used")),
            claims.FlagMap("features"));
    }

    /// <summary>Which fact a refused answer speaks to.</summary>
    public static PermissionCause CauseOf(LicenseResultCode code)
    {
        // Codes not listed become ServerRefusal.
        switch (code)
        {
            case LicenseResultCode.CheckLimitReached:
                return PermissionCause.TrialLimitReached;

            case LicenseResultCode.FeatureNotEnabled:
                return PermissionCause.FeatureNotIncluded;

            case LicenseResultCode.Expired:
                return PermissionCause.Expired;

            // These all read the same to the user: nothing is allowed until
            // they attend to the licence in Settings.
            case LicenseResultCode.DeviceNotAuthorized:
            case LicenseResultCode.Revoked:
            case LicenseResultCode.ActivationLimitExceeded:
                return PermissionCause.NotLicensed;

            default:
                return PermissionCause.ServerRefusal;
        }
    }

    // Values outside an int are dropped rather than wrapped: an allowance that
    // will not fit is an unusable number anyway.
    private static IReadOnlyDictionary<string, int> Counts(IReadOnlyDictionary<string, long> source)
    {
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var pair in source)
        {
            // Negative values are dropped as well. For example, 5 is kept, while 3000000000 and -1
            // are dropped.
            if (pair.Value >= 0 && pair.Value <= int.MaxValue)
            {
                counts[pair.Key] = (int)pair.Value;
            }
        }
        return counts;
    }
}
