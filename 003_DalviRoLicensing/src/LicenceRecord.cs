using System;
using System.Text.Json;

namespace DalviRo.Licensing
{
    /// <summary>
    /// The licence file's contents: the last token the server issued to this machine, when the
    /// server last confirmed it, and the activation counts it last stated. Only the token is
    /// trusted, and only after <see cref="TokenValidator"/> accepts it.
    /// </summary>
    internal sealed class LicenceRecord
    {
        public string Token { get; set; }

        public DateTimeOffset? ConfirmedUtc { get; set; }

        public int? ActivationsUsed { get; set; }

        public int? ActivationsAllowed { get; set; }

        /// <summary>The record the text holds, or null when it is not one.</summary>
        public static LicenceRecord Read(string text)
        {
            try { return JsonSerializer.Deserialize<LicenceRecord>(text, LicenceServerClient.Json); }
            catch (JsonException) { return null; }
        }

        public string Write()
        {
            return JsonSerializer.Serialize(this, LicenceServerClient.Json);
        }
    }
}
