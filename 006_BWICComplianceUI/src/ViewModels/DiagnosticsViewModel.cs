using System;
using System.Collections.Generic;

namespace BWICCompliance.UI.ViewModels
{
    /// <summary>
    /// One labelled diagnostic value, which may be flagged as a problem.
    /// </summary>
    public sealed class DiagnosticLine
    {
        public DiagnosticLine(string label, string value, bool isProblem = false)
        {
            // Null label or value becomes an empty string, so a bound row never shows a null and a
            // caller may pass one without a check.
            Label = label ?? string.Empty;
            Value = value ?? string.Empty;
            IsProblem = isProblem;
        }

        public string Label { get; }
        public string Value { get; }
        public bool IsProblem { get; }
    }

    /// <summary>A named group of diagnostic lines, shown as one bordered block.</summary>
    public sealed class DiagnosticGroup
    {
        public DiagnosticGroup(string heading, IReadOnlyList<DiagnosticLine> lines)
        {
            Heading = heading ?? string.Empty;
            // A null list becomes an empty one, so a group with no lines renders just its heading
            // and iterating Lines never needs a null test.
            Lines = lines ?? Array.Empty<DiagnosticLine>();
        }

        public string Heading { get; }
        public IReadOnlyList<DiagnosticLine> Lines { get; }
    }
}
