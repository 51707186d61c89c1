using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// Every value to write onto one opening.
    /// </summary>
    public sealed class OpeningParameterWrites
    {
        public OpeningParameterWrites(ElementRef reference, string openingMark, IReadOnlyList<ParameterValueWrite> values)
        {
            Ref = reference ?? throw new ArgumentNullException(nameof(reference));
            OpeningMark = openingMark ?? string.Empty;
            Values = values ?? Array.Empty<ParameterValueWrite>();
        }

        /// <summary>The opening written to.</summary>
        public ElementRef Ref { get; }

        /// <summary>The opening's mark, for progress and for the report.</summary>
        public string OpeningMark { get; }

        /// <summary>The values, one per parameter.</summary>
        public IReadOnlyList<ParameterValueWrite> Values { get; }
    }
}
