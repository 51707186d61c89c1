using System;

namespace BWICCompliance.Core.Ports.Platform
{
    /// <summary>
    /// The add-in's log. Writing to it never throws: a log that cannot be written must not stop
    /// the work it describes.
    /// </summary>
    public interface IAppLogger
    {
        /// <summary>Detail for diagnosing a fault; may be left out of the log.</summary>
        void Debug(string message);

        /// <summary>What happened, in the normal course of things.</summary>
        void Info(string message);

        /// <summary>Something the user may need to know went less well than it should.</summary>
        void Warn(string message);

        /// <summary>Something failed, with the exception when there is one.</summary>
        void Error(string message, Exception? exception = null);

        /// <summary>
        /// A logger writing to the same log whose lines name <paramref name="scope"/>, such as the
        /// class or command that writes them.
        /// </summary>
        IAppLogger ForScope(string scope);
    }
}
