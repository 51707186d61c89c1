using System;
using BWICCompliance.Core.Model.Assessment;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// One value that did not take, with the parameter, the kind of problem and what Revit said.
    /// </summary>
    public sealed class ParameterWriteFailure
    {
        public ParameterWriteFailure(string parameterName, ParameterWriteProblem problem, string? detail)
        {
            ParameterName = parameterName ?? string.Empty;
            Problem = problem;
            Detail = string.IsNullOrWhiteSpace(detail) ? null : detail;
        }

        /// <summary>The parameter the value was meant for.</summary>
        public string ParameterName { get; }

        /// <summary>The kind of problem.</summary>
        public ParameterWriteProblem Problem { get; }

        /// <summary>What Revit or the writer said about it, or null when there is nothing to add to the problem.</summary>
        public string? Detail { get; }
    }
}
