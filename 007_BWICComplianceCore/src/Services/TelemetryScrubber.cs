using System;
using System.Text;
using System.Text.RegularExpressions;

namespace BWICCompliance.Core.Services;

/// <summary>
/// The local scrub that runs before any text value leaves the machine,
/// whatever endpoint it was meant for.
/// </summary>
/// <remarks>
/// <para>
/// The patterns cover Windows paths, file and project-file names, long
/// numeric ids, e-mail addresses and GUIDs, so a value that cannot be shown
/// clean is never handed to the sink in the first place.
/// </para>
/// <para>
/// Pure string work: unit-testable without Revit, a filesystem or a
/// network.
/// </para>
/// </remarks>
public static class TelemetryScrubber
{
    private static readonly Regex WindowsPath =
        new Regex(@"(?:[a-zA-Z]:\\|\\\\|file:///?)[^\s""'<>|]*", RegexOptions.Compiled);

    private static readonly Regex FileName = new Regex(
        @"[^\s\\/:*?""'<>|]+\.(?:rvt|rfa|rte|rft|rvt\.\d+|dwg|dxf|ifc|nwc|nwd|pdf|xlsx|xls|csv|docx|txt|log|json)\b",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private static readonly Regex Email =
        new Regex(@"[^\s@""'<>]+@[^\s@""'<>]+\.[^\s@""'<>]+", RegexOptions.Compiled);

    private static readonly Regex Guid = new Regex(
        @"\{?[0-9a-fA-F]{8}-?[0-9a-fA-F]{4}-?[0-9a-fA-F]{4}-?[0-9a-fA-F]{4}-?[0-9a-fA-F]{12}\}?",
        RegexOptions.Compiled);

    private static readonly Regex LongNumber =
        new Regex(@"\b\d{6,}\b", RegexOptions.Compiled);

    /// <summary>
    /// The replacement every removed identifier becomes.
    /// </summary>
    public const string Redacted = "[redacted]";

    /// <summary>
    /// Removes anything the patterns consider an identifier from
    /// <paramref name="text"/>.
    /// </summary>
    /// <param name="text">The text.</param>
    public static string Clean(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        string cleaned = text;
        // Paths go first so a whole path becomes one marker before the file-name pattern can split
        // it.
        cleaned = WindowsPath.Replace(cleaned, Redacted);
        // Listed extensions only, including Revit backups such as "model.0003.rvt".
        cleaned = FileName.Replace(cleaned, Redacted);
        cleaned = Email.Replace(cleaned, Redacted);
        // GUIDs run before long numbers, so an all-digit group is caught as part of a GUID, not
        // separately.
        cleaned = Guid.Replace(cleaned, Redacted);
        // Six or more digits, which covers element ids while leaving short counts.
        cleaned = LongNumber.Replace(cleaned, Redacted);

        return cleaned;
    }

    /// <summary>
    /// Redacts a name: anything supplied is replaced outright — names have
    /// no shape a pattern can find safely.
    /// </summary>
    /// <param name="name">A name, when present.</param>
    public static string RemoveName(string name)
    {
        return string.IsNullOrWhiteSpace(name) ? string.Empty : Redacted;
    }

    /// <summary>
    /// Distils an exception to type names and scrubbed messages, followed by
    /// its scrubbed stack trace without source file locations.
    /// </summary>
    /// <param name="exception">The exception.</param>
    public static string CleanException(Exception exception)
    {
        if (exception == null)
        {
            return string.Empty;
        }

        var builder = new StringBuilder(512);

        // Inner exceptions are appended, outermost first, joined by " -> ".
        for (Exception? current = exception; current != null; current = current.InnerException)
        {
            if (builder.Length > 0)
            {
                builder.Append(" -> ");
            }

            builder.Append(current.GetType().FullName);

            string message = Clean(current.Message);
            if (message.Length > 0)
            {
                builder.Append(": ").Append(message);
            }
        }

        // Only the outermost exception's stack is included.
        string stack = CleanStackTrace(exception.StackTrace);
        if (stack.Length > 0)
        {
            builder.Append(Environment.NewLine).Append(stack);
        }

        return builder.ToString();
    }

    private static string CleanStackTrace(string? stackTrace)
    {
        if (string.IsNullOrEmpty(stackTrace))
        {
            return string.Empty;
        }

        var builder = new StringBuilder(256);
        string[] lines = stackTrace.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (line.Length == 0)
            {
                continue;
            }

            // The runtime appends the build host's path as " in <file>:line
            // n"; it is cut off.
            int inFile = line.IndexOf(" in ", StringComparison.Ordinal);
            // Everything from the first " in " on is cut, including a method signature that
            // happens to contain those words.
            if (inFile >= 0)
            {
                line = line.Substring(0, inFile);
            }

            line = Clean(line);

            if (builder.Length > 0)
            {
                builder.Append(Environment.NewLine);
            }

            builder.Append(line);
        }

        return builder.ToString();
    }

    /// <summary>
    /// True when nothing in <paramref name="text"/> matches an identifier
    /// pattern — what the recorder checks before sending a fact.
    /// </summary>
    /// <param name="text">The text.</param>
    public static bool LooksClean(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return true;
        }

        // The same patterns as Clean, so text Clean produced normally passes; the recheck guards
        // only a replacement that recreates a match.
        return !WindowsPath.IsMatch(text) &&
            !FileName.IsMatch(text) &&
            !Email.IsMatch(text) &&
            !Guid.IsMatch(text) &&
            !LongNumber.IsMatch(text);
    }
}
