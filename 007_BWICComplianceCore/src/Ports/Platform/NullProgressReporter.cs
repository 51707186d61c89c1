using System;

namespace BWICCompliance.Core.Ports.Platform
{
    /// <summary>
    /// A reporter that hears nothing, for a caller that passed none.
    /// </summary>
    public sealed class NullProgressReporter : IProgressReporter
    {
        private NullProgressReporter()
        {
        }

        /// <summary>The one instance; it holds no state.</summary>
        public static NullProgressReporter Instance { get; } = new NullProgressReporter();

        /// <inheritdoc/>
        public void BeginStage(string name, int? total = null)
        {
        }

        /// <inheritdoc/>
        public void Advance(int steps, string? item = null)
        {
        }

        /// <inheritdoc/>
        public void EndStage(TimeSpan elapsed)
        {
        }

        /// <inheritdoc/>
        public void ReportWarning(string message)
        {
        }
    }
}
