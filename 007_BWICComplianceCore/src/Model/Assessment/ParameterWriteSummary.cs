using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// What one write of results into the model did: when, by whom, how much, and into which
    /// parameters. Kept so the dashboard and the assessment record can say a write was made.
    /// </summary>
    public sealed class ParameterWriteSummary {
        /// <param name="writtenUtc">When the write was made.</param>
        /// <param name="user">Who made it; null is read as empty.</param>
        /// <param name="openingsWritten">How many openings took at least one value.</param>
        /// <param name="valuesWritten">How many values were written.</param>
        /// <param name="valuesFailed">How many values could not be written.</param>
        /// <param name="parameters">The parameters the write applies; null is read as none.</param>
        public ParameterWriteSummary(
            DateTimeOffset writtenUtc,
            string? user,
            int openingsWritten,
            int valuesWritten,
            int valuesFailed,
            IReadOnlyList<string>? parameters) {
            WrittenUtc = writtenUtc;
            User = user ?? string.Empty;
            OpeningsWritten = openingsWritten;
            ValuesWritten = valuesWritten;
            ValuesFailed = valuesFailed;
            Parameters = parameters ?? Array.Empty<string>();
        }

        /// <summary>When the write was made.</summary>
        public DateTimeOffset WrittenUtc { get; }

        /// <summary>Who made it.</summary>
        public string User { get; }

        /// <summary>How many openings took at least one value.</summary>
        public int OpeningsWritten { get; }

        /// <summary>How many values were written.</summary>
        public int ValuesWritten { get; }

        /// <summary>How many values could not be written.</summary>
        public int ValuesFailed { get; }

        /// <summary>The parameters the write applies, whether or not their values changed. Never null.</summary>
        public IReadOnlyList<string> Parameters { get; }
    }
}
