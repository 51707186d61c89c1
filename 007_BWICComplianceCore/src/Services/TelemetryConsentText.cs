using System;
using System.Globalization;
using BWICCompliance.Core.Model.Telemetry;

namespace BWICCompliance.Core.Services;

/// <summary>
/// The text form of <see cref="TelemetryConsent"/> that a settings file
/// stores.
/// </summary>
/// <remarks>
/// <para>
/// Pure string work, so the round trip is tested without a disk or a
/// Revit. Parsing is lenient: a missing or unreadable line leaves its
/// switch at the default; unknown lines are ignored.
/// </para>
/// </remarks>
public static class TelemetryConsentText
{
    /// <summary>
    /// The text for a consent, remembering which notice version it was
    /// taken against.
    /// </summary>
    /// <param name="consent">The switches.</param>
    /// <param name="acceptedVersion">The notice version accepted.</param>
    /// <param name="acceptedUtc">When it was accepted, UTC.</param>
    public static string ToText(
        TelemetryConsent consent,
        string acceptedVersion,
        DateTimeOffset acceptedUtc)
    {
        if (consent == null)
        {
            throw new ArgumentNullException(nameof(consent));
        }

        var builder = new System.Text.StringBuilder(96);
        // Values are written as lowercase "true"/"false", the exact forms ParseBool accepts.
        builder.Append("usage=").Append(consent.UsageAllowed ? "true" : "false").Append('\n');
        builder
            .Append("diagnostics=")
            .Append(consent.DiagnosticsAllowed ? "true" : "false")
            .Append('\n');
        builder
            .Append("acceptedVersion=")
            .Append((acceptedVersion ?? string.Empty).Trim())
            .Append('\n');
        builder
            .Append("acceptedUtc=")
            .Append(acceptedUtc.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture))
            .Append('\n');

        return builder.ToString();
    }

    /// <summary>
    /// The consent stored in a settings file's text.
    /// </summary>
    /// <param name="text">The text.</param>
    public static TelemetryConsent Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            // Blank text, such as a missing file, gives the default consent.
            return TelemetryConsent.Default;
        }

        bool usage = TelemetryConsent.Default.UsageAllowed;
        bool diagnostics = TelemetryConsent.Default.DiagnosticsAllowed;

        string[] lines = text.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            int equals = line.IndexOf('=');
            // Zero excludes a line starting with "=", which has no key.
            if (equals <= 0)
            {
                continue;
            }

            string key = line.Substring(0, equals).Trim();
            string value = line.Substring(equals + 1).Trim();
            // Keys match case-sensitively; "Usage=" is ignored and leaves the default.
            if (key == "usage")
            {
                usage = ParseBool(value, usage);
            }
            else if (key == "diagnostics")
            {
                diagnostics = ParseBool(value, diagnostics);
            }
        }

        // The acceptance lines are skipped here and read by ReadAcceptedVersion.
        return new TelemetryConsent(usage, diagnostics);
    }

    /// <summary>
    /// Reads the version of the notice a consent was taken against, or the
    /// empty string.
    /// </summary>
    /// <param name="text">The settings file's text.</param>
    public static string ReadAcceptedVersion(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }

        string[] lines = text.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            // The first such line wins; later duplicates are ignored.
            if (line.StartsWith("acceptedVersion=", StringComparison.Ordinal))
            {
                return line.Substring("acceptedVersion=".Length).Trim();
            }
        }

        return string.Empty;
    }

    private static bool ParseBool(string value, bool fallback)
    {
        if (value == "true")
        {
            return true;
        }

        if (value == "false")
        {
            return false;
        }

        // Anything other than exact lowercase keeps the previous value, so "True" or "1" does not
        // change consent.
        return fallback;
    }
}
