using System;
using System.Collections.Generic;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Core.Platform
{
    /// <summary>
    /// A reporter that keeps the warnings a job raises, each with the stage it was in, so they
    /// can be shown with the result. Progress itself is not shown. Safe to report to from
    /// several threads.
    /// </summary>
    public sealed class CollectingProgressReporter : IProgressReporter
    {
        private readonly object _gate = new object();
        private readonly List<ProgressWarning> _warnings = new List<ProgressWarning>();
        private string? _stage;

        /// <summary>The warnings raised so far, in the order they were raised.</summary>
        public IReadOnlyList<ProgressWarning> Warnings
        {
            get
            {
                lock (_gate)
                {
                    // A copy, so a reader never sees the list change under it.
                    return _warnings.ToArray();
                }
            }
        }

        /// <inheritdoc/>
        public void BeginStage(string name, int? total = null)
        {
            lock (_gate)
            {
                _stage = name;
            }
        }

        /// <inheritdoc/>
        public void Advance(int steps, string? item = null)
        {
        }

        /// <inheritdoc/>
        public void EndStage(TimeSpan elapsed)
        {
            lock (_gate)
            {
                _stage = null;
            }
        }

        /// <summary>Keeps the warning with the current stage; a blank warning says nothing and is dropped.</summary>
        public void ReportWarning(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            lock (_gate)
            {
                _warnings.Add(new ProgressWarning(_stage, message));
            }
        }
    }
}
