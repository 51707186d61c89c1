/*
 * Result codes for licensing operations: success, or key, expiry, device, limit, server or feature
 * failures.
 */
namespace DalviRo.Licensing
{
    public enum LicenseResultCode
    {
        Success,
        InvalidKey,
        Expired,
        ActivationLimitExceeded,
        DeviceNotAuthorized,
        ServerError,
        CheckLimitReached,
        ExportLimitReached,
        Revoked,
        FeatureNotEnabled
    }
}
