using System;

namespace BWICCompliance.Core.Platform
{
    /// <summary>
    /// A warning raised while a job ran, with the stage it was raised in, to be shown with the
    /// result.
    /// </summary>
    public sealed class ProgressWarning
    {
        /// <summary>Creates the warning; a blank stage means it was raised outside any stage.</summary>
        /// <exception cref="ArgumentException"><paramref name="message"/> is blank.</exception>
        public ProgressWarning(string? stage, string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                throw new ArgumentException("A warning needs something to say.", nameof(message));
            }

            Stage = string.IsNullOrWhiteSpace(stage) ? null : stage!.Trim();
            Message = message.Trim();
        }

        /// <summary>The stage the job was in, or null.</summary>
        public string? Stage { get; }

        /// <summary>What the user should be told.</summary>
        public string Message { get; }

        /// <summary>The message, led by its stage when it has one: "Resolving linked models: ...".</summary>
        public override string ToString() => Stage == null ? Message : Stage + ": " + Message;
    }
}
