using BWICCompliance.Core.Platform;
using BWICCompliance.Core.Ports.Platform;
using Xunit;

namespace BWICCompliance.Tests;

/// <summary>The add-in's log file: lines written, scopes named, the file rolled past its size.</summary>
public sealed class RollingFileLoggerTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder and no test reads
    /// another's log.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "bwic-log-" + Guid.NewGuid().ToString("N"));

    public RollingFileLoggerTests() => Directory.CreateDirectory(_folder);

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private string LogPath => Path.Combine(_folder, "bwic-2025.log");

    [Fact]
    public void Writes_levels_scopes_and_exceptions_and_leaves_debug_out_unless_asked()
    {
        IAppLogger logger = new RollingFileLogger(LogPath, false);
        logger.Info("Startup complete.");
        logger.Debug("hidden detail");
        logger.ForScope("Scan").ForScope("HostResolver").Warn("No host found.");
        logger.Error("Startup failed.", new InvalidOperationException("boom"));

        string[] lines = File.ReadAllLines(LogPath);
        // The levels are padded to five characters, which is why INFO and WARN are matched with a
        // trailing space.
        Assert.Contains(lines, l => l.Contains("INFO ") && l.EndsWith("Startup complete."));
        Assert.Contains(lines, l => l.Contains("WARN ") && l.Contains("[Scan/HostResolver] No host found."));
        // The exception goes on lines of its own, so the message line still ends with the message.
        Assert.Contains(lines, l => l.Contains("ERROR") && l.EndsWith("Startup failed."));
        Assert.Contains(lines, l => l.Contains("InvalidOperationException: boom"));
        Assert.DoesNotContain(lines, l => l.Contains("hidden detail"));

        // A second logger on the same path, with the flag that lets debug lines through.
        new RollingFileLogger(LogPath, true).Debug("shown detail");
        Assert.Contains(File.ReadAllLines(LogPath), l => l.Contains("DEBUG") && l.EndsWith("shown detail"));
    }

    [Fact]
    public void Rolls_the_file_past_its_size_and_keeps_only_the_newest_rolled_files()
    {
        // Each message is at least 48 characters plus a newline, so a 400-byte file holds at most
        // eight of them. The forty lines need at least five files, but only three are kept, so the
        // oldest lines must be gone.
        var logger = new RollingFileLogger(LogPath, false, maxFileBytes: 400, keptFiles: 2);
        for (int i = 0; i < 40; i++)
        {
            logger.Info("line " + i.ToString("00") + " " + new string('x', 40));
        }

        string first = Path.Combine(_folder, "bwic-2025.1.log");
        string second = Path.Combine(_folder, "bwic-2025.2.log");
        Assert.True(File.Exists(first));
        Assert.True(File.Exists(second));
        Assert.False(File.Exists(Path.Combine(_folder, "bwic-2025.3.log")));
        foreach (string file in new[] { LogPath, first, second })
        {
            Assert.True(new FileInfo(file).Length <= 400, file + " grew past the limit");
        }

        // Newest in the current file, the ones before it in .1, then .2; the oldest are gone.
        Assert.Contains("line 39", File.ReadAllText(LogPath));
        string[] rolledLast = File.ReadAllLines(first);
        string[] rolledFirst = File.ReadAllLines(second);
        // Consecutive numbers across each roll show that no line is lost or repeated where the
        // file rolled.
        Assert.Equal(Number(rolledFirst[^1]) + 1, Number(rolledLast[0]));
        Assert.Equal(Number(rolledLast[^1]) + 1, Number(File.ReadAllLines(LogPath)[0]));
        Assert.DoesNotContain("line 00", File.ReadAllText(LogPath) + string.Join("", rolledLast) + string.Join("", rolledFirst));
    }

    /// <summary>
    /// Reads the two-digit counter that follows "line ".
    /// </summary>
    private static int Number(string line) =>
        int.Parse(line.Substring(line.IndexOf("line ", StringComparison.Ordinal) + 5, 2));

    [Fact]
    public void A_line_that_cannot_be_written_is_lost_without_throwing()
    {
        // The folder is never created, so the write cannot land anywhere. The logger must drop it
        // without throwing and must not make the folder.
        var logger = new RollingFileLogger(Path.Combine(_folder, "missing", "bwic-2025.log"), false);
        logger.Info("nowhere to go");
        Assert.False(Directory.Exists(Path.Combine(_folder, "missing")));
    }
}
