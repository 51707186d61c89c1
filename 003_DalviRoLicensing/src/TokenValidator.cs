/*
 * Validates a signed licence token made of base64url header, payload and signature segments
 * against an RSA public key read from PEM. Validate verifies the signature first and only then
 * decodes the JSON. It then checks algorithm, issuer, audience, product, device and expiry in that
 * order. The first failing check returns an Invalid result with a message for the user. A past
 * expiry returns Expired with the claims, and anything else returns Valid with a tier parsed from
 * license_type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace DalviRo.Licensing
{
    public sealed class TokenValidator
    {
        public const string Issuer = "DalviRo.LicenseServer";
        public const string Audience = "DalviRo.RevitPlugins";

        /// <summary>
        /// Parsed once in the constructor, then imported into a fresh RSA object on every Validate
        /// call.
        /// </summary>
        private readonly RSAParameters _key;

        public TokenValidator(string publicKeyPem)
        {
            _key = RsaPublicKey.FromPem(publicKeyPem);
        }

        /// <summary>
        /// Expiry is compared with the caller's now rather than the system clock.
        /// </summary>
        public TokenValidation Validate(string token, string productId, string deviceId, DateTimeOffset now)
        {
            if (string.IsNullOrWhiteSpace(token))
                return TokenValidation.Invalid("No licence token is stored on this machine.");

            IReadOnlyList<string> parts;
            try { parts = Base64Url.Split(token); }
            catch (FormatException ex) { return TokenValidation.Invalid("The stored licence token is malformed. " + ex.Message); }

            // The signed bytes are the header and payload segments exactly as they appear in the
            // token, joined by a dot, not their decoded JSON.
            var signedPart = Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]);
            byte[] signature;
            try { signature = Base64Url.Decode(parts[2]); }
            catch (FormatException) { return TokenValidation.Invalid("The licence token's signature is malformed."); }

            // A new RSA instance per call, disposed when the block ends.
            using (var rsa = CreateRsa())
            {
                rsa.ImportParameters(_key);

                bool signed;
                // RS256 means SHA-256 with PKCS#1 v1.5 padding.
                try { signed = rsa.VerifyData(signedPart, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1); }
                catch (CryptographicException ex)
                {
                    // A provider exception gets its own message, so it is not mistaken for a
                    // forged token.
                    return TokenValidation.Invalid("This machine could not verify the licence signature: " + ex.Message
                        + " That is a problem with the cryptography provider on this computer, not with the licence key.");
                }

                if (!signed)
                    return TokenValidation.Invalid("The licence token was not signed by the Syvonor licence server. Activate again to obtain a valid one.");
            }

            // Reached only after the signature has verified, so unverified JSON is never parsed.
            JsonElement header, payload;
            try
            {
                header = Parse(parts[0]);
                payload = Parse(parts[1]);
            }
            catch (Exception ex) when (ex is JsonException || ex is FormatException) { return TokenValidation.Invalid("The licence token's contents are not readable."); }

            if (!string.Equals(Text(header, "alg"), "RS256", StringComparison.Ordinal))
                return TokenValidation.Invalid("The licence token names an unexpected signing algorithm.");

            if (!string.Equals(Text(payload, "iss"), Issuer, StringComparison.Ordinal))
                return TokenValidation.Invalid("The licence token was issued by someone else.");

            if (!AudienceMatches(payload))
                return TokenValidation.Invalid("The licence token was issued for another product family.");

            var product = Text(payload, "product_id");
            // The product match ignores case, so a token for "abc" passes a productId of "ABC".
            // The device match below is exact.
            if (!string.Equals(product, productId, StringComparison.OrdinalIgnoreCase))
                return TokenValidation.Invalid("This licence is for " + (product ?? "another product") + ", not for " + productId + ".");

            // A token signed for one device is worthless on another, so a copied licence directory
            // looks like no licence at all rather than like an expired one.
            if (!string.Equals(Text(payload, "device_id"), deviceId, StringComparison.Ordinal))
                return TokenValidation.Invalid("This licence token was issued for a different machine. Activate this machine to use the licence here.");

            // A missing, non-numeric or non-integer exp, such as 1.5, gives null and so an Invalid
            // result.
            var expiresAt = Expiry(payload);
            if (expiresAt == null)
                return TokenValidation.Invalid("The licence token states no expiry.");

            // Claims are read before the expiry test so that an Expired result still carries them.
            var claims = TokenClaims.Read(payload);

            // An expiry equal to now already counts as expired.
            if (expiresAt.Value <= now)
                return TokenValidation.Expired("The licence expired on " + expiresAt.Value.UtcDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".", expiresAt.Value, claims);

            // An unrecognised license_type yields LicenseTier.Unknown rather than rejecting the
            // token.
            return TokenValidation.Valid(Tier(Text(payload, "license_type")), expiresAt.Value, claims);
        }

        /// <summary>
        /// Accepts aud either as a single string or as an array containing the expected audience.
        /// </summary>
        private static bool AudienceMatches(JsonElement payload)
        {
            JsonElement aud;
            if (!payload.TryGetProperty("aud", out aud))
                return false;
            if (aud.ValueKind == JsonValueKind.String)
                return string.Equals(aud.GetString(), Audience, StringComparison.Ordinal);
            if (aud.ValueKind == JsonValueKind.Array)
                foreach (var entry in aud.EnumerateArray())
                    if (entry.ValueKind == JsonValueKind.String && string.Equals(entry.GetString(), Audience, StringComparison.Ordinal))
                        return true;
            return false;
        }

        private static JsonElement Parse(string part)
        {
            // Decode failures surface as FormatException here, which the caller catches with
            // JsonException.
            using (var doc = JsonDocument.Parse(Base64Url.Decode(part)))
                return doc.RootElement.Clone();
        }

        /// <summary>
        /// Returns null when the property is absent or not a JSON string.
        /// </summary>
        private static string Text(JsonElement element, string name)
        {
            JsonElement value;
            if (!element.TryGetProperty(name, out value) || value.ValueKind != JsonValueKind.String)
                return null;
            return value.GetString();
        }

        private static DateTimeOffset? Expiry(JsonElement payload)
        {
            JsonElement exp;
            long seconds;
            if (!payload.TryGetProperty("exp", out exp) || exp.ValueKind != JsonValueKind.Number || !exp.TryGetInt64(out seconds))
                return null;
            return DateTimeOffset.FromUnixTimeSeconds(seconds);
        }

        private static RSA CreateRsa()
        {
            return RSA.Create();
        }

        /// <summary>
        /// Matches only enum names, ignoring case. So "professional" gives Professional and
        /// "dev_support" gives Dev_Support, while a numeric string such as "3" gives Unknown.
        /// </summary>
        public static LicenseTier Tier(string licenseType)
        {
            if (string.IsNullOrWhiteSpace(licenseType))
                return LicenseTier.Unknown;
            foreach (var name in Enum.GetNames(typeof(LicenseTier)))
                if (string.Equals(name, licenseType, StringComparison.OrdinalIgnoreCase))
                    return (LicenseTier)Enum.Parse(typeof(LicenseTier), name);
            return LicenseTier.Unknown;
        }
    }

    /// <summary>
    /// Immutable outcome that can only be built through the three factory methods below.
    /// </summary>
    public sealed class TokenValidation
    {
        private TokenValidation(bool isValid, bool isExpired, LicenseTier tier, DateTimeOffset? expiresAt, string message, TokenClaims claims)
        {
            IsValid = isValid;
            IsExpired = isExpired;
            Tier = tier;
            ExpiresAt = expiresAt;
            Message = message;
            Claims = claims;
        }

        public bool IsValid { get; }
        public bool IsExpired { get; }
        public LicenseTier Tier { get; }
        public DateTimeOffset? ExpiresAt { get; }
        public string Message { get; }
        public TokenClaims Claims { get; }

        public static TokenValidation Valid(LicenseTier tier, DateTimeOffset expiresAt, TokenClaims claims = null)
        {
            return new TokenValidation(true, false, tier, expiresAt, "The licence is valid.", claims);
        }

        public static TokenValidation Invalid(string message)
        {
            // Invalid results carry no tier, expiry or claims.
            return new TokenValidation(false, false, LicenseTier.Unknown, null, message, null);
        }

        public static TokenValidation Expired(string message, DateTimeOffset expiresAt, TokenClaims claims = null)
        {
            // Keeps the expiry date and claims for display, but the tier is always Unknown.
            return new TokenValidation(false, true, LicenseTier.Unknown, expiresAt, message, claims);
        }
    }
}
