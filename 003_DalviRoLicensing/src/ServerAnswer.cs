using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DalviRo.Licensing
{
    /// <summary>
    /// One answer from the licence server, in the JSON shape every endpoint shares (camelCase):
    /// success, code, message, and, where the request calls for them, a signed token, activation
    /// counts and the device list. <see cref="Reached"/> is false when no answer arrived.
    /// </summary>
    internal sealed class ServerAnswer
    {
        public bool Success { get; set; }

        /// <summary>The server's result code by name (a LicenseResultCode or TrialResultCode member).</summary>
        public string Code { get; set; }

        public string Message { get; set; }

        /// <summary>A compact signed licence token; null when the answer carries none.</summary>
        public string Token { get; set; }

        public int? ActivationsUsed { get; set; }

        public int? ActivationsAllowed { get; set; }

        public int? Seats { get; set; }

        public int? ReleasesLeft { get; set; }

        public List<ActivationInfo> Devices { get; set; }

        [JsonIgnore]
        public bool Reached { get; private set; } = true;

        /// <summary>No answer arrived; the message says why.</summary>
        public static ServerAnswer Unreachable(string why)
        {
            return new ServerAnswer { Reached = false, Code = "ServerError", Message = "The licence server could not be reached. " + why };
        }

        /// <summary>
        /// Reads a body the server sent with the given HTTP status. An empty body is the status's
        /// own success or failure; a body that is not the shared shape is a server error. Success
        /// needs a 2xx status as well as "success": true.
        /// </summary>
        public static ServerAnswer Read(string body, int status, JsonSerializerOptions json)
        {
            var statusOk = status >= 200 && status <= 299;
            if (string.IsNullOrWhiteSpace(body))
                return new ServerAnswer { Success = statusOk, Code = statusOk ? null : "ServerError", Message = statusOk ? null : "The licence server answered HTTP " + status + " with nothing more." };

            ServerAnswer answer;
            try { answer = JsonSerializer.Deserialize<ServerAnswer>(body, json); }
            catch (JsonException) { answer = null; }
            if (answer == null)
                return new ServerAnswer { Code = "ServerError", Message = "The licence server's answer (HTTP " + status + ") could not be read." };

            answer.Success = answer.Success && statusOk;
            return answer;
        }
    }
}
