using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DalviRo.Licensing;

using BWICCompliance.Core.Model.Licensing;
using BWICCompliance.Core.Model.Telemetry;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;
using BWICCompliance.Revit.Application;
using BWICCompliance.Revit.Versioning;

namespace BWICCompliance.Revit.Licensing;

/// <summary>
/// The plug-in's connection to the shared licensing service: activation,
/// offline grace, trials, the bundle's allowance and the activation list.
/// The licence server's replies are checked against its public key.
/// </summary>
public sealed class RaldaLiaLicenseService : ILicenseService
{
    /// <summary>The licencing product identifier. Changing it orphans existing copies.</summary>
    public const string ProductId = "bwic-compliance";

    private readonly LicenseManager _manager;
    private readonly IAppLogger _logger;
    private readonly LicensingOptions _options;
    /// <summary>
    /// _state is only ever replaced whole, under _gate. Readers take a snapshot through State and
    /// never see a half-written value.
    /// </summary>
    private LicenseState _state;
    private readonly object _gate = new object();

    /// <param name="logger">Where activations, refreshes and refusals are recorded.</param>
    /// <param name="pluginVersion">Informational only: sent to the licence server with each request.</param>
    public RaldaLiaLicenseService(IAppLogger logger, string pluginVersion)
    {
        _logger = (logger ?? throw new ArgumentNullException(nameof(logger))).ForScope("Licence");
        // LicensingOptions takes positional arguments, including two nulls and the 14-day span.
        // Reordering them changes their meaning without a compile error.
        _options = new LicensingOptions(
            ProductId, AddinPaths.UserDataDirectory, LicenseServerKey.Pem, pluginVersion,
            null, TimeSpan.FromDays(14), null);
        _manager = new LicenseManager(_options);
        // Inspect reads what is stored on this machine. No network call happens until RefreshAsync
        // or BeginBackgroundRefresh.
        _state = _manager.Inspect();
        // Only the display form of the device id is logged.
        _logger.Info($"Startup state: {_state.Status}, device {DeviceIdentity.ForDisplay(_manager.DeviceId)}.");
    }

    /// <inheritdoc/>
    public LicenseState State
    {
        get { lock (_gate) { return _state; } }
    }

    /// <inheritdoc/>
    public LicenceReading Read() => LicenceReadings.From(State);

    /// <inheritdoc/>
    public string DeviceId => _manager.DeviceId;

    /// <inheritdoc/>
    public string DeviceIdForDisplay => DeviceIdentity.ForDisplay(_manager.DeviceId);

    /// <inheritdoc/>
    public string LicenseFilePath => _manager.LicenseFilePath;

    /// <inheritdoc/>
    public LicensePlan Plan
    {
        get
        {
            // State is read once so that IsLicensed and Tier come from the same snapshot, even if
            // Adopt runs in between.
            var state = State;
            // An unlicensed state is None whatever its tier says.
            if (!state.IsLicensed) return LicensePlan.None;
            // Tiers not listed fall through to Professional.
            return state.Tier switch
            {
                LicenseTier.Enterprise or LicenseTier.Internal or LicenseTier.Custom =>
                    LicensePlan.Enterprise,
                LicenseTier.Professional or LicenseTier.Trial or LicenseTier.Dev or LicenseTier.Dev_Support =>
                    LicensePlan.Professional,
                LicenseTier.Verified or LicenseTier.Certified or LicenseTier.Standard =>
                    LicensePlan.Standard,
                _ => LicensePlan.Professional,
            };
        }
    }

    /// <inheritdoc/>
    public bool IsFeatureEnabled(string featureKey)
    {
        // No feature list yet: "licensed" is the only meaningful distinction,
        // and an unlicensed session has nothing a paid feature could unlock.
        return State.IsLicensed;
    }

    /// <inheritdoc/>
    public int? MaxOpeningsPerRun => null;

    // ---- lifecycle ------------------------------------------------------

    /// <summary>
    /// Asks the server whether the licence is still good, over the network,
    /// and adopts the answer.
    /// </summary>
    public async Task<LicenseState> RefreshAsync(CancellationToken cancellationToken = default)
    {
        // ConfigureAwait(false) lets the rest run off the calling thread. Adopt only locks and
        // logs, so it makes no Revit API call there.
        var state = await _manager.RefreshAsync(cancellationToken).ConfigureAwait(false);
        // Adopt runs only after a successful await. If the manager throws, the previous state is
        // kept and the exception reaches the caller.
        Adopt(state, "Refreshed");
        return state;
    }

    /// <summary>Activates a licence key on this device.</summary>
    public async Task<LicenseState> ActivateAsync(string licenseKey, CancellationToken cancellationToken = default)
    {
        var state = await _manager.ActivateAsync(licenseKey, cancellationToken).ConfigureAwait(false);
        Adopt(state, "Activation");
        return state;
    }

    /// <summary>Starts, or adopts, this device's trial.</summary>
    public async Task<TrialResult> StartTrialAsync(
        string email, string fullName = null, string companyName = null,
        CancellationToken cancellationToken = default)
    {
        // The trial's state is adopted whatever its code, so a refused trial also replaces the
        // current state.
        var result = await _manager.StartTrialAsync(email, fullName, companyName, cancellationToken).ConfigureAwait(false);
        _logger.Info($"Trial request: {result.Code}.");
        Adopt(result.State, "Trial");
        return result;
    }

    /// <summary>
    /// Books a feature touch or an export against the bundle's allowance, or
    /// releases one. A granted answer is adopted as the new licence state.
    /// </summary>
    public async Task<ConsumptionResult> ConsumeAsync(
        string kind, int amount, string projectId, string consumptionId, bool release = false,
        CancellationToken cancellationToken = default)
    {
        var result = await _manager.ConsumeAsync(kind, amount, projectId, consumptionId, release, cancellationToken)
            .ConfigureAwait(false);

        // Refused and unreachable answers leave the held state untouched, so a failed network call
        // never changes what the session believes.
        if (result.WasGranted)
        {
            Adopt(result.State, $"Consumed {kind}");
        }

        return result;
    }

    // ---- telemetry ------------------------------------------------------

    /// <summary>
    /// Posts one anonymous signal. Returns whether it was sent.
    /// A failure here is logged and otherwise ignored.
    /// </summary>
    public async Task<bool> PostTelemetryAsync(
        TelemetryChannel channel, string name, string occurredIso,
        IReadOnlyDictionary<string, string> facts,
        CancellationToken cancellationToken = default)
    {
        // Any channel other than Diagnostics is sent as "usage".
        var req = new TelemetryRequest
        {
            Channel = channel == TelemetryChannel.Diagnostics ? "diagnostics" : "usage",
            Name = name,
            OccurredUtc = occurredIso,
            Facts = new Dictionary<string, string>(StringComparer.Ordinal),
        };
        // The caller's facts are copied first, so the "revit" entry written next overwrites any
        // caller value under that key.
        foreach (var kv in facts) req.Facts[kv.Key] = kv.Value;

        // The Revit version is useful for both channels and stops every sender
        // reading it from somewhere subtly different.
        req.Facts["revit"] = RevitVersionAdapterFactory.CompiledForVersion.ToString(System.Globalization.CultureInfo.InvariantCulture);

        // The URL is chosen by the same channel test used for the channel name above.
        var url = channel == TelemetryChannel.Diagnostics ? _options.DiagnosticsUrl : _options.TelemetryUrl;
        try
        {
            // Only the post is inside the try. Any exception, cancellation included, becomes false
            // and is logged at Debug.
            return await _manager.PostTelemetryAsync(url, req, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.Debug($"A telemetry post failed: {ex.Message}");
            return false;
        }
    }

    /// <summary>Forgets the local licence state (the Settings "sign out" action).</summary>
    public void SignOut()
    {
        // The manager signs out first, so the Inspect that follows adopts whatever state is left
        // afterwards.
        _manager.SignOut();
        Adopt(_manager.Inspect(), "Signed out");
    }

    /// <summary>
    /// Lists the activations on this key. Returns the server's answer whether
    /// or not it is a success; a refusal is logged with the server's reason.
    /// </summary>
    public async Task<DeviceListResponse> ListDevicesAsync(CancellationToken cancellationToken = default)
    {
        // A failed list is returned to the caller, not thrown. The caller must check Success.
        var list = await _manager.ListDevicesAsync(cancellationToken).ConfigureAwait(false);
        if (!list.Success)
        {
            _logger.Warn($"The device list could not be read. {list.Message}");
        }
        return list;
    }

    /// <summary>
    /// Frees an activation. When it frees this machine's, the local licence
    /// state is read again the way <see cref="SignOut"/> does.
    /// </summary>
    public async Task<ReleaseResult> ReleaseAsync(
        string deviceId = null, CancellationToken cancellationToken = default)
    {
        var result = await _manager.ReleaseAsync(deviceId, cancellationToken).ConfigureAwait(false);
        // ClearedThisMachine is tested first. When it is set, the state is re-read and no failure
        // warning is logged, even if Success is false.
        if (result.ClearedThisMachine)
        {
            // Inspect says what this machine is left with.
            Adopt(_manager.Inspect(), "Released this machine");
        }
        else if (!result.Success)
        {
            _logger.Warn($"An activation could not be freed. {result.Message}");
        }
        return result;
    }

    /// <summary>
    /// Revalidates in the background after startup, so the first licence
    /// touch is not the one that blocks. Failures are logged and otherwise
    /// ignored.
    /// </summary>
    public void BeginBackgroundRefresh()
    {
        // The task is discarded, so the catch inside it is the only place its exception is
        // observed. Nothing waits for it to finish.
        _ = Task.Run(async () =>
        {
            try
            {
                await RefreshAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Refresh failures are logged at Warn, and the previous state stays in place.
                _logger.Warn($"The background licence refresh failed. {ex.Message}");
            }
        });
    }

    private void Adopt(LicenseState state, string what)
    {
        // Only the assignment is locked, and the logging runs outside the lock. When two Adopts
        // race, the later assignment wins.
        lock (_gate)
        {
            _state = state;
        }

        _logger.Info($"{what}: {state.Status}. {state.Message}");
        // The server message and the warning are logged only when they are not blank.
        if (!string.IsNullOrWhiteSpace(state.ServerMessage))
        {
            _logger.Info($"Licence server said: {state.ServerMessage}");
        }
        if (!string.IsNullOrWhiteSpace(state.Warning))
        {
            _logger.Warn(state.Warning);
        }
    }
}

/// <summary>
/// Telemetry posting, handed to the core's reporter through
/// <see cref="ITelemetrySink"/>.
/// </summary>
public sealed class RaldaLiaTelemetrySink : ITelemetrySink
{
    private readonly RaldaLiaLicenseService _licence;
    private readonly IAppLogger _logger;

    /// <summary>Sends through the licence service started in the composition root.</summary>
    public RaldaLiaTelemetrySink(RaldaLiaLicenseService licence, IAppLogger logger)
    {
        _licence = licence ?? throw new ArgumentNullException(nameof(licence));
        _logger = (logger ?? throw new ArgumentNullException(nameof(logger))).ForScope("Telemetry");
    }

    /// <inheritdoc/>
    public async Task<bool> SendAsync(TelemetrySignal signal, CancellationToken cancellationToken = default)
    {
        // A null signal returns false without posting or logging.
        if (signal == null) return false;

        var sent = await _licence.PostTelemetryAsync(
                signal.Channel, signal.Name, signal.OccurredIso, signal.Facts, cancellationToken)
            .ConfigureAwait(false);
        // Both outcomes are logged at Debug, with the channel word first.
        _logger.Debug($"{(signal.Channel == TelemetryChannel.Diagnostics ? "diagnostics " : "usage ")}{signal.Name}: {(sent ? "sent" : "not sent")}");
        return sent;
    }
}

/// <summary>
/// Touches, handed to the core's use cases as a plain port: no licensing
/// type beyond <see cref="UsageAnswer"/> crosses it.
/// </summary>
public sealed class RaldaLiaUsageConsumer : IUsageConsumer
{
    private readonly RaldaLiaLicenseService _licence;
    private readonly IAppLogger _logger;

    /// <summary>Consumes against the bundle's allowance through the shared licence service.</summary>
    public RaldaLiaUsageConsumer(RaldaLiaLicenseService licence, IAppLogger logger)
    {
        _licence = licence ?? throw new ArgumentNullException(nameof(licence));
        _logger = (logger ?? throw new ArgumentNullException(nameof(logger))).ForScope("Usage");
    }

    /// <inheritdoc/>
    public async Task<UsageAnswer> ConsumeAsync(
        UsageKind kind, int amount, string projectId, string consumptionId, bool release = false,
        CancellationToken cancellationToken = default)
    {
        // The kind is turned into its wire word before the call; the same word is used in the log
        // line.
        var result = await _licence.ConsumeAsync(
            Wire(kind), amount, projectId, consumptionId, release, cancellationToken)
            .ConfigureAwait(false);

        // There are three outcomes: granted; refused, meaning the server answered no; and
        // unreachable, meaning no answer arrived.
        _logger.Info($"{(release ? "Release " : "Consume ")}{Wire(kind)} x{amount.ToString(System.Globalization.CultureInfo.InvariantCulture)} [{consumptionId}]: " +
                     (result.WasGranted ? "granted" : result.WasReached ? "refused" : "unreachable") +
                     $". {result.Message}");

        if (result.WasGranted)
        {
            return UsageAnswer.Granted();
        }

        // Unreachable names no cause: "no network" is not a thing the user
        // can do anything about, and must never read as one.
        if (!result.WasReached)
        {
            return UsageAnswer.Unreachable(result.Message);
        }
        // Reached but not granted: the cause comes from the result code.
        return UsageAnswer.Refused(CauseOf(result.Code), result.Message);
    }

    // The two kind words the system uses.
    private static string Wire(UsageKind kind) =>
        kind == UsageKind.Export ? "export" : "check";

    /// <summary>
    /// Delegates, so the table from code to cause exists only in LicenceReadings.
    /// </summary>
    private static PermissionCause CauseOf(LicenseResultCode code) => LicenceReadings.CauseOf(code);
}

/// <summary>
/// Where the consent to share usage and diagnostics data is written down.
///
/// One file for every product on the machine: the user is asked once, not
/// once per plug-in. The file is plain text the person can read.
/// </summary>
public sealed class FileTelemetryConsentStore : ITelemetryConsentStore
{
    private const string FileName = "telemetry-consent.txt";
    private readonly IAppLogger _logger;

    /// <summary>Reads and writes the consent record.</summary>
    public FileTelemetryConsentStore(IAppLogger logger)
    {
        _logger = (logger ?? throw new ArgumentNullException(nameof(logger))).ForScope("Telemetry");
    }

    /// <summary>
    /// The machine-wide folder the consent is kept in: one answer for every
    /// plug-in, so a person who has said no to one product is asked nothing by
    /// the next.
    /// </summary>
    private static string SharedFolder => System.IO.Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Syvonor");

    /// <summary>
    /// Path hides System.IO.Path inside this class, so the framework's Path is always written out
    /// in full.
    /// </summary>
    private static string Path => System.IO.Path.Combine(SharedFolder, FileName);
    /// <summary>
    /// LegacyPath is only read. Save always writes to the shared folder.
    /// </summary>
    private static string LegacyPath => System.IO.Path.Combine(AddinPaths.UserDataDirectory, FileName);

    /// <inheritdoc/>
    public TelemetryConsent Load()
    {
        return TelemetryConsentText.Parse(ReadAll());
    }

    /// <inheritdoc/>
    public string AcceptedVersion()
    {
        return TelemetryConsentText.ReadAcceptedVersion(ReadAll());
    }

    /// <inheritdoc/>
    public void Save(TelemetryConsent consent, string acceptedVersion, DateTimeOffset acceptedUtc)
    {
        try
        {
            // CreateDirectory does nothing when the folder already exists.
            System.IO.Directory.CreateDirectory(SharedFolder);
            // WriteAllText replaces the whole file; no earlier answer is kept.
            System.IO.File.WriteAllText(Path, TelemetryConsentText.ToText(consent, acceptedVersion, acceptedUtc));
            _logger.Info($"Telemetry consent saved: usage {(consent.UsageAllowed ? "on" : "off")}, diagnostics {(consent.DiagnosticsAllowed ? "on" : "off")}.");
        }
        catch (Exception ex)
        {
            // Keeping the preference is a nicety; it never blocks the work.
            _logger.Warn($"Telemetry consent could not be saved: {ex.Message}");
        }
    }

    // The machine-wide file first, then the per-user one a previous release
    // wrote, so an answer already given is honoured rather than asked again.
    private string ReadAll()
    {
        try
        {
            // When the shared file exists it wins, and the legacy file is not read at all.
            if (System.IO.File.Exists(Path)) return System.IO.File.ReadAllText(Path);
            return System.IO.File.Exists(LegacyPath) ? System.IO.File.ReadAllText(LegacyPath) : null;
        }
        catch (Exception ex)
        {
            // Unreadable consent means nothing is sent: the safe direction.
            _logger.Debug($"Telemetry consent could not be read: {ex.Message}");
            return null;
        }
    }
}
