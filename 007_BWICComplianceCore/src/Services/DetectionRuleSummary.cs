using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// One detection rule as the report explains it: where it stands in the order, what it looks
    /// for in words, and how many openings it was credited with.
    /// </summary>
    public sealed class DetectionRuleSummary
    {
        public DetectionRuleSummary(int order, string? id, bool enabled, IReadOnlyList<string> criteria, int openingsFound)
        {
            Order = order;
            Id = id ?? string.Empty;
            Enabled = enabled;
            Criteria = criteria ?? throw new ArgumentNullException(nameof(criteria));
            OpeningsFound = openingsFound;
        }

        /// <summary>The rule's place in the order the rules are tried, counted from 1.</summary>
        public int Order { get; }

        public string Id { get; }

        /// <summary>False for a rule that is switched off and was not applied.</summary>
        public bool Enabled { get; }

        /// <summary>One plain-English line per condition; an element had to meet every one.</summary>
        public IReadOnlyList<string> Criteria { get; }

        /// <summary>How many openings this rule was the first to match.</summary>
        public int OpeningsFound { get; }
    }
}
