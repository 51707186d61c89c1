using System;
using System.Globalization;

using Autodesk.Revit.ApplicationServices;

using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Revit.Versioning;

/// <summary>Chooses the <see cref="IRevitVersionAdapter"/> for this session.</summary>
internal static class RevitVersionAdapterFactory
{
    /// <summary>The oldest Revit release supported.</summary>
    public const int MinimumSupportedVersion = 2024;

    /// <summary>
    /// The newest Revit this build supports. A later release is declared
    /// unsupported rather than assumed compatible.
    /// </summary>
    public const int MaximumSupportedVersion = 2027;

    /// <summary>
    /// Chooses the adapter for the Revit this session runs in.
    /// </summary>
    /// <exception cref="NotSupportedException">
    /// The Revit version is outside <see cref="MinimumSupportedVersion"/>
    /// to <see cref="MaximumSupportedVersion"/>.
    /// </exception>
    public static IRevitVersionAdapter Create(ControlledApplication application, IAppLogger logger)
    {
        ArgumentNullException.ThrowIfNull(application);
        ArgumentNullException.ThrowIfNull(logger);

        // VersionNumber comes back as a string, for example "2025".
        var version = application.VersionNumber;
        // Uses the invariant culture with NumberStyles.Integer, so surrounding whitespace and a
        // sign are accepted but separators and decimals are not. Text that does not parse is
        // refused rather than guessed at.
        if (!int.TryParse(version, NumberStyles.Integer, CultureInfo.InvariantCulture, out var major))
        {
            throw new NotSupportedException($"Could not interpret the Revit version '{version}'.");
        }

        // The range is checked before the switch, so an unsupported release gets the message that
        // names the supported span. The switch default is reached only if the constants and the
        // arms disagree.
        if (major < MinimumSupportedVersion || major > MaximumSupportedVersion)
        {
            throw new NotSupportedException(
                $"BWIC Compliance supports Revit {MinimumSupportedVersion}–{MaximumSupportedVersion}. " +
                $"This is Revit {major}.");
        }

        // A mismatch inside the range is only warned about. The adapter for the running release is
        // still returned.
        if (major != CompiledForVersion)
        {
            logger.Warn(
                $"This build targets Revit {CompiledForVersion} but is running in Revit {major}. " +
                "The wrong build has probably been deployed. Install the build matching this Revit version.");
        }

        // There is one arm per year from MinimumSupportedVersion to MaximumSupportedVersion.
        // Raising either constant needs a matching arm and adapter class.
        return major switch
        {
            2024 => new Revit2024Adapter(),
            2025 => new Revit2025Adapter(),
            2026 => new Revit2026Adapter(),
            2027 => new Revit2027Adapter(),
            _ => throw new NotSupportedException($"No adapter for Revit {major}.")
        };
    }

    /// <summary>The Revit release this build was compiled against.</summary>
    public static int CompiledForVersion => 2025;
}
