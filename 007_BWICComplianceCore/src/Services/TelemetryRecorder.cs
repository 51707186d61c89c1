using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Model.Telemetry;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Core.Services;

/// <summary>
/// Turns what the plugin observes into telemetry signals — only when
/// consent allows, and only once the facts have been scrubbed clean.
/// </summary>
/// <remarks>
/// <para>
/// With consent off nothing here touches the sink, whatever the workflow
/// asks. A fact that does not scrub clean is dropped and the drop is logged
/// locally by its key, never the value.
/// </para>
/// </remarks>
public sealed class TelemetryRecorder
{
    private readonly ITelemetrySink _sink;
    private readonly IClock _clock;
    private readonly Func<TelemetryConsent> _consent;
    private readonly IAppLogger _logger;

    /// <summary>
    /// Builds the recorder.
    /// </summary>
    /// <param name="sink">Where signals go.</param>
    /// <param name="clock">Stamps each signal.</param>
    /// <param name="consent">The consent in force; read per signal so
    /// changing settings takes effect immediately.</param>
    /// <param name="logger">Receives what scrubbing dropped, and send
    /// failures.</param>
    public TelemetryRecorder(
        ITelemetrySink sink,
        IClock clock,
        Func<TelemetryConsent> consent,
        IAppLogger logger)
    {
        _sink = sink ?? throw new ArgumentNullException(nameof(sink));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _consent = consent ?? throw new ArgumentNullException(nameof(consent));
        // Null is checked before ForScope is called, so a null logger throws
        // ArgumentNullException.
        _logger = (logger ?? throw new ArgumentNullException(nameof(logger))).ForScope("Telemetry");
    }

    /// <summary>
    /// Records a usage event if consent allows; returns whether the sink
    /// accepted a signal.
    /// </summary>
    /// <param name="name">The event name; an empty name is ignored.</param>
    /// <param name="facts">Coarse facts; each value is scrubbed and dropped
    /// when it cannot be shown clean.</param>
    /// <param name="cancellationToken">Cancels the send.</param>
    public Task<bool> RecordUsageAsync(
        string name,
        IReadOnlyDictionary<string, string>? facts = null,
        CancellationToken cancellationToken = default)
    {
        return SendAsync(TelemetryChannel.Usage, name, facts, cancellationToken);
    }

    /// <summary>
    /// Records a diagnostic event (a distilled error) if consent allows.
    /// The exception is reduced by the local scrubber first.
    /// </summary>
    /// <param name="where">Where the error arose, by module and operation,
    /// no identifiers.</param>
    /// <param name="exception">The error.</param>
    /// <param name="cancellationToken">Cancels the send.</param>
    public Task<bool> RecordCrashAsync(
        string where,
        Exception exception,
        CancellationToken cancellationToken = default)
    {
        var facts = new Dictionary<string, string>(System.StringComparer.Ordinal)
        {
            ["where"] = (where ?? string.Empty).Trim(),
            ["exception"] = TelemetryScrubber.CleanException(exception),
        };

        return SendAsync(TelemetryChannel.Diagnostics, "crash", facts, cancellationToken);
    }

    private async Task<bool> SendAsync(
        TelemetryChannel channel,
        string name,
        IReadOnlyDictionary<string, string>? facts,
        CancellationToken cancellationToken)
    {
        // Consent is checked first, before any fact is scrubbed or logged, so with consent off the
        // call has no side effects.
        if (!_consent().Allows(channel))
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }

        // Facts are rebuilt into a fresh dictionary so the caller's values never reach the sink
        // unscrubbed.
        var cleanFacts = new Dictionary<string, string>(System.StringComparer.Ordinal);
        if (facts != null)
        {
            foreach (KeyValuePair<string, string> fact in facts)
            {
                string cleaned = TelemetryScrubber.Clean(fact.Value);
                // Clean then recheck: whatever the replacement still matches is dropped whole
                // rather than sent.
                if (!TelemetryScrubber.LooksClean(cleaned))
                {
                    // Only the key is logged; the value might still carry the identifier.
                    _logger.Warn("A telemetry fact was dropped because it did not scrub clean: " + fact.Key);
                    continue;
                }

                cleanFacts[fact.Key] = cleaned;
            }
        }

        // The clock stamps when the signal is built, not when the sink delivers it.
        var signal = new TelemetrySignal(channel, name, _clock.UtcNow, cleanFacts);

        try
        {
            // Awaited inside the try so an asynchronous send fault is caught as well as a
            // synchronous throw.
            return await _sink.SendAsync(signal, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            // Telemetry failure is invisible to the workflow by design; it
            // is logged locally and nothing more.
            _logger.Debug("A telemetry signal could not be sent: " + exception.Message);
            // A cancelled send also ends up here and returns false, not a cancelled task.
            return false;
        }
    }
}
