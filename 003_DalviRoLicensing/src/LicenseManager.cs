using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace DalviRo.Licensing
{
    /// <summary>
    /// The licence client for one product on this machine. It keeps the last token the licence
    /// server issued in a file under the user data directory, judges it locally with
    /// <see cref="TokenValidator"/> and the offline grace, and talks to the server over HTTP with
    /// JSON. Only a token the validator accepts, confirmed within the grace, makes a state licensed.
    /// </summary>
    public sealed class LicenseManager
    {
        private const string FileName = "licence.json";

        private readonly LicensingOptions _options;
        private readonly TokenValidator _validator;
        private readonly LicenceServerClient _server;
        private readonly object _gate = new object();

        /// <summary>Reads nothing yet; a bad public key throws here.</summary>
        public LicenseManager(LicensingOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _validator = new TokenValidator(options.PublicKeyPem);
            _server = new LicenceServerClient(options.Timeout);
            DeviceId = DeviceIdentity.ForThisMachine();
            LicenseFilePath = Path.Combine(options.UserDataDirectory, FileName);
        }

        /// <summary>This machine's device id, which a token must name.</summary>
        public string DeviceId { get; }

        /// <summary>Where the licence is kept on this machine.</summary>
        public string LicenseFilePath { get; }

        /// <summary>The state of the stored licence, judged locally. Makes no network call.</summary>
        public LicenseState Inspect()
        {
            var now = DateTimeOffset.UtcNow;
            string text;
            try
            {
                lock (_gate)
                {
                    text = File.Exists(LicenseFilePath) ? File.ReadAllText(LicenseFilePath) : null;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return new LicenseState(LicenseStatus.InternalError, "The licence file on this machine could not be read.",
                    warning: ex.Message);
            }

            if (text == null)
                return new LicenseState(LicenseStatus.Unlicensed, "No licence is stored on this machine. Activate a licence key or start a trial.");

            var record = LicenceRecord.Read(text);
            if (record == null)
                return new LicenseState(LicenseStatus.InternalError, "The licence file on this machine is not readable.",
                    stored: text, warning: "Activate again to replace " + LicenseFilePath + ".");

            var validation = _validator.Validate(record.Token, _options.ProductId, DeviceId, now);
            if (validation.IsExpired)
                return new LicenseState(LicenseStatus.Expired, validation.Message, validation.Tier, validation.Claims,
                    validation.ExpiresAt, false, text, record.ActivationsUsed, record.ActivationsAllowed);
            if (!validation.IsValid)
                return new LicenseState(LicenseStatus.Unlicensed, validation.Message, stored: text);

            // A confirmation time ahead of the clock is not trusted: the clock, or the file, is wrong.
            var confirmed = record.ConfirmedUtc;
            var withinGrace = confirmed.HasValue && confirmed.Value <= now && now - confirmed.Value <= _options.OfflineGrace;
            if (!withinGrace)
                return new LicenseState(LicenseStatus.Unconfirmed,
                    !confirmed.HasValue ? "The licence server has not confirmed this licence."
                    : confirmed.Value > now ? "The licence server's last confirmation is dated after this computer's clock."
                    : "The licence server last confirmed this licence on " + Day(confirmed.Value) + ", more than " + (int)_options.OfflineGrace.TotalDays + " days ago.",
                    validation.Tier, validation.Claims, validation.ExpiresAt, false, text, record.ActivationsUsed, record.ActivationsAllowed);

            return new LicenseState(LicenseStatus.Licensed, "The licence is valid until " + Day(validation.ExpiresAt.Value) + ".",
                validation.Tier, validation.Claims, validation.ExpiresAt, true, text, record.ActivationsUsed, record.ActivationsAllowed);
        }

        /// <summary>
        /// Asks the server to confirm the stored licence and adopts a new token it issues. With no
        /// stored token the server is still asked, by device, for a licence it holds for this machine.
        /// </summary>
        public async Task<LicenseState> RefreshAsync(CancellationToken cancellationToken)
        {
            var token = StoredToken();
            var answer = await _server.PostAsync(Url("refresh"), new
            {
                productId = _options.ProductId, deviceId = DeviceId, pluginVersion = _options.PluginVersion, token
            }, cancellationToken).ConfigureAwait(false);
            return Adopt(answer, "The licence server did not confirm the licence.");
        }

        /// <summary>Activates a licence key on this machine.</summary>
        public async Task<LicenseState> ActivateAsync(string key, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(key))
                return Inspect().With(message: "Enter a licence key to activate.");

            var answer = await _server.PostAsync(Url("activate"), new
            {
                productId = _options.ProductId, deviceId = DeviceId, pluginVersion = _options.PluginVersion,
                machineName = Environment.MachineName, licenseKey = key.Trim()
            }, cancellationToken).ConfigureAwait(false);
            return Adopt(answer, "The licence server refused the activation.");
        }

        /// <summary>Asks the server for a trial licence on this machine.</summary>
        public async Task<TrialResult> StartTrialAsync(string email, string fullName, string companyName, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(email))
                return new TrialResult(TrialResultCode.BadRequest, Inspect(), "An email address is needed to start a trial.");

            var answer = await _server.PostAsync(Url("trial"), new
            {
                productId = _options.ProductId, deviceId = DeviceId, pluginVersion = _options.PluginVersion,
                machineName = Environment.MachineName, email = email.Trim(), fullName, companyName
            }, cancellationToken).ConfigureAwait(false);

            var state = Adopt(answer, "The licence server did not start a trial.");
            if (!answer.Reached)
                return new TrialResult(TrialResultCode.ServerError, state, answer.Message);

            var code = Code(answer.Code, answer.Success ? TrialResultCode.Issued : TrialResultCode.ServerError);
            // "Issued" counts only when the trial licence it sent holds here.
            if (code == TrialResultCode.Issued && !state.IsLicensed)
                code = TrialResultCode.ServerError;
            return new TrialResult(code, state, state.Message);
        }

        /// <summary>
        /// Books usage of one kind ("check" or "export") against the licence's allowance, or
        /// releases it. The consumption id makes a repeated request count once.
        /// </summary>
        public async Task<ConsumptionResult> ConsumeAsync(string kind, int amount, string projectId, string consumptionId, bool release, CancellationToken cancellationToken)
        {
            var answer = await _server.PostAsync(Url("consume"), new
            {
                productId = _options.ProductId, deviceId = DeviceId, pluginVersion = _options.PluginVersion,
                token = StoredToken(), kind, amount, projectId, consumptionId, release
            }, cancellationToken).ConfigureAwait(false);

            var state = Adopt(answer, "The licence server refused the request.");
            if (!answer.Reached)
                return new ConsumptionResult(false, false, state, answer.Message, LicenseResultCode.ServerError);

            if (answer.Success && state.IsLicensed)
                return new ConsumptionResult(true, true, state, answer.Message ?? state.Message, LicenseResultCode.Success);

            var code = Code(answer.Code, LicenseResultCode.ServerError);
            return new ConsumptionResult(false, true, state, state.Message, code == LicenseResultCode.Success ? LicenseResultCode.ServerError : code);
        }

        /// <summary>Lists the machines activated on this licence.</summary>
        public async Task<DeviceListResponse> ListDevicesAsync(CancellationToken cancellationToken)
        {
            var answer = await _server.PostAsync(Url("devices"), new
            {
                productId = _options.ProductId, deviceId = DeviceId, pluginVersion = _options.PluginVersion, token = StoredToken()
            }, cancellationToken).ConfigureAwait(false);

            if (!answer.Success)
                return new DeviceListResponse(false, answer.Message ?? "The licence server did not list the devices.");
            return new DeviceListResponse(true, answer.Message, answer.Devices, answer.Seats,
                answer.ActivationsUsed, answer.ActivationsAllowed, answer.ReleasesLeft);
        }

        /// <summary>
        /// Frees the activation of the given device, or of this machine when none is given; freeing
        /// this machine's also removes its stored licence.
        /// </summary>
        public async Task<ReleaseResult> ReleaseAsync(string deviceId, CancellationToken cancellationToken)
        {
            var target = string.IsNullOrWhiteSpace(deviceId) ? DeviceId : deviceId.Trim();
            var answer = await _server.PostAsync(Url("release"), new
            {
                productId = _options.ProductId, deviceId = DeviceId, pluginVersion = _options.PluginVersion,
                token = StoredToken(), releaseDeviceId = target
            }, cancellationToken).ConfigureAwait(false);

            if (!answer.Success)
                return new ReleaseResult(false, answer.Message ?? "The licence server did not free the activation.", false);

            var thisMachine = string.Equals(target, DeviceId, StringComparison.Ordinal);
            if (thisMachine)
                SignOut();
            return new ReleaseResult(true, answer.Message ?? "The activation was freed.", thisMachine);
        }

        /// <summary>Posts one telemetry signal to the given address; whether the server accepted it.</summary>
        public async Task<bool> PostTelemetryAsync(string url, TelemetryRequest request, CancellationToken cancellationToken)
        {
            if (request == null)
                return false;
            var answer = await _server.PostAsync(url, request, cancellationToken).ConfigureAwait(false);
            return answer.Success;
        }

        /// <summary>Forgets the licence stored on this machine. The server still counts the activation.</summary>
        public void SignOut()
        {
            lock (_gate)
            {
                if (File.Exists(LicenseFilePath))
                    File.Delete(LicenseFilePath);
            }
        }

        /// <summary>
        /// The state after a server answer. A token it carries is stored only when the validator
        /// accepts it, and only then counts as a confirmation; anything else leaves the stored
        /// licence as it was, with the server's words or the reason it could not be reached.
        /// </summary>
        private LicenseState Adopt(ServerAnswer answer, string refused)
        {
            if (!answer.Reached)
                return Inspect().With(warning: answer.Message);
            if (!answer.Success)
                return Inspect().With(message: answer.Message ?? refused, serverMessage: answer.Message);
            if (answer.Token == null)
                return Inspect().With(serverMessage: answer.Message);

            var now = DateTimeOffset.UtcNow;
            var validation = _validator.Validate(answer.Token, _options.ProductId, DeviceId, now);
            if (!validation.IsValid)
                return Inspect().With(message: "The licence server's answer could not be accepted. " + validation.Message, serverMessage: answer.Message);

            var previous = StoredRecord();
            Store(new LicenceRecord
            {
                Token = answer.Token,
                ConfirmedUtc = now,
                ActivationsUsed = answer.ActivationsUsed ?? previous?.ActivationsUsed,
                ActivationsAllowed = answer.ActivationsAllowed ?? previous?.ActivationsAllowed
            });
            return Inspect().With(serverMessage: answer.Message);
        }

        private string Url(string endpoint)
        {
            return _options.ServerUrl == null ? null : _options.ServerUrl + "/" + endpoint;
        }

        private LicenceRecord StoredRecord()
        {
            try
            {
                lock (_gate)
                {
                    return File.Exists(LicenseFilePath) ? LicenceRecord.Read(File.ReadAllText(LicenseFilePath)) : null;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }

        private string StoredToken()
        {
            var token = StoredRecord()?.Token;
            return string.IsNullOrWhiteSpace(token) ? null : token;
        }

        /// <summary>Replaces the licence file whole, through a temporary file beside it.</summary>
        private void Store(LicenceRecord record)
        {
            lock (_gate)
            {
                Directory.CreateDirectory(_options.UserDataDirectory);
                var temporary = LicenseFilePath + ".tmp";
                File.WriteAllText(temporary, record.Write());
                File.Move(temporary, LicenseFilePath, true);
            }
        }

        private static T Code<T>(string name, T fallback) where T : struct
        {
            T code;
            return !string.IsNullOrWhiteSpace(name) && Enum.TryParse(name.Trim(), true, out code) && Enum.IsDefined(typeof(T), code) ? code : fallback;
        }

        private static string Day(DateTimeOffset moment)
        {
            return moment.UtcDateTime.ToString("d MMMM yyyy", CultureInfo.InvariantCulture);
        }
    }
}
