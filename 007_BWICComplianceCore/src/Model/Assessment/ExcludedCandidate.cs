using System;
using BWICCompliance.Core.Model.Library;

namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// A tested system the project's policy withheld before matching, with why. It was never
    /// measured against the opening.
    /// </summary>
    public sealed class ExcludedCandidate {
        /// <param name="system">The system that was withheld.</param>
        /// <param name="code">Why, as a failure cause code.</param>
        /// <param name="reason">Why, in words.</param>
        public ExcludedCandidate(TestedSystem system, string code, string? reason) {
            System = system ?? throw new ArgumentNullException(nameof(system));
            ReasonCode = code ?? throw new ArgumentNullException(nameof(code));
            Reason = reason ?? string.Empty;
        }

        /// <summary>The system that was withheld.</summary>
        public TestedSystem System { get; }

        /// <summary>Why it was withheld, as a failure cause code.</summary>
        public string ReasonCode { get; }

        /// <summary>Why it was withheld, in words.</summary>
        public string Reason { get; }
    }
}
