using BWICCompliance.Core.Services;

namespace BWICCompliance.Revit.Commands
{
    /// <summary>
    /// The outcome of asking for a compliance check: the checked result, or the reason there is not one. A no-rule bundle and a host/runner fault are distinct
    /// outcomes that compose differently — <see cref="GenerateReportCommand.AssembleAndFile"/> stops at a fault but lets a no-rule result through to the
    /// unassessed report — so the command decides which to stop on rather than this carrying an enum.
    /// </summary>
    internal sealed class ComplianceCheckAttempt
    {
        /// <summary>
        /// Private so the two factories are the only way in; whether a run exists is what decides
        /// success, and the message travels with a completed run as well as with a refused one.
        /// </summary>
        private ComplianceCheckAttempt(CachedRun run, string message)
        {
            Run = run;
            Message = message;
        }

        /// <summary>The checked result, or <c>null</c> when the check did not run.</summary>
        public CachedRun Run { get; }

        /// <summary>The reason the check did not run, or an empty string when it did.</summary>
        public string Message { get; }

        /// <summary><c>true</c> when a result was produced.</summary>
        public bool Succeeded => Run != null;

        /// <summary>A result was produced.</summary>
        public static ComplianceCheckAttempt Completed(CachedRun run, string message) => new ComplianceCheckAttempt(run, message);

        /// <summary>No result — <paramref name="message"/> is the reason.</summary>
        public static ComplianceCheckAttempt NotRun(string message) => new ComplianceCheckAttempt(null, message);
    }
}
