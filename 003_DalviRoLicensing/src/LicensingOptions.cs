using System;

namespace DalviRo.Licensing
{
    /// <summary>
    /// What the licence client is told by the product that uses it: which product, where its data
    /// lives, whose signatures to trust, and where and how patiently to reach the licence server.
    /// </summary>
    public sealed class LicensingOptions
    {
        /// <summary>
        /// The environment variable that names the licence server (for example
        /// "http://127.0.0.1:5171") when no server address is given. With neither, every network
        /// call reports the server unreachable.
        /// </summary>
        public const string ServerVariable = "BWIC_LICENCE_SERVER";

        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(20);

        /// <param name="productId">The product the licence must name.</param>
        /// <param name="userDataDirectory">The per-user folder the licence file is kept in.</param>
        /// <param name="publicKeyPem">The licence server's RSA public key, in PEM.</param>
        /// <param name="pluginVersion">Sent to the licence server with each request; informational.</param>
        /// <param name="serverUrl">The licence server's address; null reads <see cref="ServerVariable"/>.</param>
        /// <param name="offlineGrace">How long a licence stays in force without being confirmed by the server.</param>
        /// <param name="timeout">How long one request waits for the server; null gives 20 seconds.</param>
        public LicensingOptions(
            string productId, string userDataDirectory, string publicKeyPem, string pluginVersion,
            string serverUrl, TimeSpan offlineGrace, TimeSpan? timeout)
        {
            if (string.IsNullOrWhiteSpace(productId))
                throw new ArgumentException("A product id is required.", nameof(productId));
            if (string.IsNullOrWhiteSpace(userDataDirectory))
                throw new ArgumentException("A data directory is required.", nameof(userDataDirectory));
            if (string.IsNullOrWhiteSpace(publicKeyPem))
                throw new ArgumentException("The licence server's public key is required.", nameof(publicKeyPem));
            if (offlineGrace < TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(offlineGrace), "The offline grace cannot be negative.");
            if (timeout.HasValue && timeout.Value <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(timeout), "The timeout must be positive.");

            ProductId = productId;
            UserDataDirectory = userDataDirectory;
            PublicKeyPem = publicKeyPem;
            PluginVersion = pluginVersion ?? string.Empty;
            var server = serverUrl ?? Environment.GetEnvironmentVariable(ServerVariable);
            ServerUrl = string.IsNullOrWhiteSpace(server) ? null : server.Trim().TrimEnd('/');
            OfflineGrace = offlineGrace;
            Timeout = timeout ?? DefaultTimeout;
        }

        /// <summary>The product the licence must name.</summary>
        public string ProductId { get; }

        /// <summary>The per-user folder the licence file is kept in.</summary>
        public string UserDataDirectory { get; }

        /// <summary>The licence server's RSA public key, in PEM.</summary>
        public string PublicKeyPem { get; }

        /// <summary>Sent to the licence server with each request.</summary>
        public string PluginVersion { get; }

        /// <summary>The licence server's address without a trailing slash; null when none is set.</summary>
        public string ServerUrl { get; }

        /// <summary>How long a licence stays in force without being confirmed by the server.</summary>
        public TimeSpan OfflineGrace { get; }

        /// <summary>How long one request waits for the server.</summary>
        public TimeSpan Timeout { get; }

        /// <summary>Where usage signals are posted; null when no server is set.</summary>
        public string TelemetryUrl => ServerUrl == null ? null : ServerUrl + "/telemetry";

        /// <summary>Where diagnostic signals are posted; null when no server is set.</summary>
        public string DiagnosticsUrl => ServerUrl == null ? null : ServerUrl + "/diagnostics";
    }
}
