using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// What writing one opening's values did.
    /// </summary>
    public sealed class OpeningWriteOutcome
    {
        public OpeningWriteOutcome(
            ElementRef reference,
            string openingMark,
            int written,
            int skipped,
            IReadOnlyList<ParameterWriteFailure> failures)
        {
            Ref = reference ?? throw new ArgumentNullException(nameof(reference));
            OpeningMark = openingMark ?? string.Empty;
            Written = Math.Max(0, written);
            Skipped = Math.Max(0, skipped);
            Failures = failures ?? Array.Empty<ParameterWriteFailure>();
        }

        /// <summary>The opening.</summary>
        public ElementRef Ref { get; }

        /// <summary>The opening's mark.</summary>
        public string OpeningMark { get; }

        /// <summary>Values set.</summary>
        public int Written { get; }

        /// <summary>Values that already read exactly as asked, so were not set again.</summary>
        public int Skipped { get; }

        /// <summary>Values that could not be set.</summary>
        public IReadOnlyList<ParameterWriteFailure> Failures { get; }
    }
}
