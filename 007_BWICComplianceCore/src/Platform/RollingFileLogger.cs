using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Core.Platform
{
    /// <summary>
    /// The add-in's log file: one line per entry, appended. When the file would grow past its
    /// size limit it is rolled: <c>bwic-2025.log</c> becomes <c>bwic-2025.1.log</c>, an older
    /// <c>.1</c> becomes <c>.2</c> and so on, the oldest kept one is dropped, and a fresh file is
    /// begun.
    /// </summary>
    /// <remarks>
    /// Writing never throws: a log that cannot be written loses the line, and the work it
    /// describes carries on. The folder is not created here; start-up makes it first. The file
    /// is opened for each line and shared for reading, so it can be read, or rolled, while Revit
    /// runs. Loggers made by <see cref="ForScope"/> write to the same file under the same lock.
    /// </remarks>
    public sealed class RollingFileLogger : IAppLogger
    {
        /// <summary>The size past which the file is rolled: 5 MB.</summary>
        public const long DefaultMaxFileBytes = 5L * 1024 * 1024;

        /// <summary>How many rolled files are kept beside the current one.</summary>
        public const int DefaultKeptFiles = 3;

        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        private readonly LogFile _file;
        private readonly string? _scope;

        /// <summary>Opens the log at <paramref name="filePath"/>, appending to what is there.</summary>
        /// <param name="filePath">The log file, e.g. <c>logs\bwic-2025.log</c>.</param>
        /// <param name="includeDebug">Whether <see cref="Debug"/> lines are written.</param>
        /// <param name="maxFileBytes">The size past which the file is rolled.</param>
        /// <param name="keptFiles">How many rolled files are kept; zero keeps none.</param>
        /// <exception cref="ArgumentException"><paramref name="filePath"/> is blank.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The size is not positive or the count is negative.</exception>
        public RollingFileLogger(string filePath, bool includeDebug, long maxFileBytes = DefaultMaxFileBytes, int keptFiles = DefaultKeptFiles)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("The log needs a file to write to.", nameof(filePath));
            }

            if (maxFileBytes <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxFileBytes), maxFileBytes, "The size limit must be positive.");
            }

            if (keptFiles < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(keptFiles), keptFiles, "The number of rolled files kept cannot be negative.");
            }

            _file = new LogFile(Path.GetFullPath(filePath), includeDebug, maxFileBytes, keptFiles);
            _scope = null;
        }

        private RollingFileLogger(LogFile file, string scope)
        {
            _file = file;
            _scope = scope;
        }

        /// <summary>The file being written.</summary>
        public string FilePath => _file.Path;

        /// <summary>The scope this logger's lines name, or null for the unscoped log.</summary>
        public string? Scope => _scope;

        /// <inheritdoc/>
        public void Debug(string message)
        {
            if (_file.IncludeDebug)
            {
                Write("DEBUG", message, null);
            }
        }

        /// <inheritdoc/>
        public void Info(string message) => Write("INFO", message, null);

        /// <inheritdoc/>
        public void Warn(string message) => Write("WARN", message, null);

        /// <inheritdoc/>
        public void Error(string message, Exception? exception = null) => Write("ERROR", message, exception);

        /// <summary>
        /// A logger on the same file whose lines name <paramref name="scope"/>; a scope inside a
        /// scope names both, e.g. "Scan/RevitHostResolver".
        /// </summary>
        /// <exception cref="ArgumentException"><paramref name="scope"/> is blank.</exception>
        public IAppLogger ForScope(string scope)
        {
            if (string.IsNullOrWhiteSpace(scope))
            {
                throw new ArgumentException("A scope needs a name.", nameof(scope));
            }

            return new RollingFileLogger(_file, _scope == null ? scope.Trim() : _scope + "/" + scope.Trim());
        }

        private void Write(string level, string? message, Exception? exception)
        {
            // Example: "2025-03-01 09:15:02.120Z INFO  [T1] [Scan] Startup complete."
            var line = new StringBuilder();
            line.Append(DateTimeOffset.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture));
            line.Append(' ').Append(level.PadRight(5));
            line.Append(" [T").Append(Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture)).Append(']');
            if (_scope != null)
            {
                line.Append(" [").Append(_scope).Append(']');
            }

            line.Append(' ').Append(message ?? string.Empty);
            if (exception != null)
            {
                // The whole exception, inner ones and stack included, on the lines that follow.
                line.AppendLine();
                line.Append("    ").Append(exception.ToString().Replace(Environment.NewLine, Environment.NewLine + "    "));
            }

            line.AppendLine();
            _file.Append(Utf8.GetBytes(line.ToString()));
        }

        /// <summary>The file itself, shared by a logger and every logger scoped from it.</summary>
        private sealed class LogFile
        {
            private readonly object _gate = new object();
            private readonly long _maxBytes;
            private readonly int _keptFiles;

            public LogFile(string path, bool includeDebug, long maxBytes, int keptFiles)
            {
                Path = path;
                IncludeDebug = includeDebug;
                _maxBytes = maxBytes;
                _keptFiles = keptFiles;
            }

            public string Path { get; }

            public bool IncludeDebug { get; }

            public void Append(byte[] bytes)
            {
                lock (_gate)
                {
                    try
                    {
                        RollIfFull(bytes.Length);
                    }
                    catch (IOException)
                    {
                        // A file that cannot be rolled, e.g. held open elsewhere, is written on.
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // As above.
                    }

                    try
                    {
                        using (var stream = new FileStream(Path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                        {
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                    catch (IOException)
                    {
                        // The line is lost; the work it describes is not stopped for it.
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // As above: a read-only or locked file loses the line.
                    }
                }
            }

            /// <summary>
            /// Rolls the file when the next line would take it past the limit. A file that is
            /// still empty is never rolled, so one line longer than the limit is still written.
            /// </summary>
            private void RollIfFull(int nextLineBytes)
            {
                var current = new FileInfo(Path);
                if (!current.Exists || current.Length == 0 || current.Length + nextLineBytes <= _maxBytes)
                {
                    return;
                }

                if (_keptFiles == 0)
                {
                    File.Delete(Path);
                    return;
                }

                // Oldest first: .3 is dropped, .2 becomes .3, .1 becomes .2, the file becomes .1.
                string oldest = Rolled(_keptFiles);
                if (File.Exists(oldest))
                {
                    File.Delete(oldest);
                }

                for (int index = _keptFiles - 1; index >= 1; index--)
                {
                    string from = Rolled(index);
                    if (File.Exists(from))
                    {
                        File.Move(from, Rolled(index + 1));
                    }
                }

                File.Move(Path, Rolled(1));
            }

            /// <summary>The name of the <paramref name="index"/>th rolled file: bwic-2025.log gives bwic-2025.1.log.</summary>
            private string Rolled(int index)
            {
                string folder = System.IO.Path.GetDirectoryName(Path) ?? string.Empty;
                string name = System.IO.Path.GetFileNameWithoutExtension(Path);
                string extension = System.IO.Path.GetExtension(Path);
                return System.IO.Path.Combine(folder, name + "." + index.ToString(CultureInfo.InvariantCulture) + extension);
            }
        }
    }
}
