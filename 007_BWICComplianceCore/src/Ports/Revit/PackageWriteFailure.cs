using System;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// One package value that could not be written, and why.
    /// </summary>
    public sealed class PackageWriteFailure
    {
        public PackageWriteFailure(ElementRef reference, string familyName, ParameterWriteProblem problem, string message)
        {
            Ref = reference ?? throw new ArgumentNullException(nameof(reference));
            FamilyName = familyName ?? string.Empty;
            Problem = problem;
            Message = message ?? string.Empty;
        }

        /// <summary>The opening that was not written.</summary>
        public ElementRef Ref { get; }

        /// <summary>The opening's family.</summary>
        public string FamilyName { get; }

        /// <summary>The kind of problem.</summary>
        public ParameterWriteProblem Problem { get; }

        /// <summary>The problem in words.</summary>
        public string Message { get; }
    }
}
