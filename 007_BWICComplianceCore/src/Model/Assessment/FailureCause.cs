using System;

namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// One reason an opening is not covered, as the route-to-compliance panel states it: the cause,
    /// how many candidates it affected, and one example of it.
    /// </summary>
    public sealed class FailureCause {
        /// <param name="causeCode">The cause, as a failure cause code the advice catalogue keys on.</param>
        /// <param name="explanation">What the cause is, in words.</param>
        /// <param name="candidateCount">How many candidates the cause affected.</param>
        /// <param name="exampleDetail">One instance of it, or null.</param>
        public FailureCause(string causeCode, string? explanation, int candidateCount, string? exampleDetail) {
            Code = causeCode ?? throw new ArgumentNullException(nameof(causeCode));
            Explanation = explanation ?? string.Empty;
            CandidateCount = candidateCount;
            ExampleDetail = exampleDetail;
        }

        /// <summary>The cause code.</summary>
        public string Code { get; }

        /// <summary>What the cause is, in words.</summary>
        public string Explanation { get; }

        /// <summary>How many candidates the cause affected.</summary>
        public int CandidateCount { get; }

        /// <summary>One instance of the cause, or null.</summary>
        public string? ExampleDetail { get; }
    }
}
