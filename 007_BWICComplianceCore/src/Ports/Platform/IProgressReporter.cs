using System;

namespace BWICCompliance.Core.Ports.Platform
{
    /// <summary>
    /// Hears how a long job is getting on: its stages, each stage's steps, and the warnings
    /// that should reach the user even when the job completes.
    /// </summary>
    public interface IProgressReporter
    {
        /// <summary>A stage starts; <paramref name="total"/> is its number of steps, when known.</summary>
        void BeginStage(string name, int? total = null);

        /// <summary><paramref name="steps"/> more steps of the stage are done, the last one on <paramref name="item"/>.</summary>
        void Advance(int steps, string? item = null);

        /// <summary>The stage is over, after <paramref name="elapsed"/>.</summary>
        void EndStage(TimeSpan elapsed);

        /// <summary>Something the user should be told about the result, such as a model that could not be read.</summary>
        void ReportWarning(string message);
    }
}
