using System;

using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// One opening's scan results, shaped for reading rather than for reuse.
    ///
    /// It lives in Core so every reader of a scan's rows works from the same values.
    ///
    /// Every value is produced from what was found.
    /// </summary>
    public sealed class ScanOpeningRow
    {
        public ScanOpeningRow(
            string openingMark,
            ElementRef reference,
            string opening,
            string level,
            string host,
            string fireRating,
            string services,
            int serviceCount,
            ScanRowState state,
            string note)
        {
            // Nulls become empty strings so Matches and ToString never have to guard against null
            // text; only the reference is required.
            OpeningMark = openingMark ?? string.Empty;
            Ref = reference ?? throw new ArgumentNullException(nameof(reference));
            Opening = opening ?? string.Empty;
            Level = level ?? string.Empty;
            Host = host ?? string.Empty;
            FireRating = fireRating ?? string.Empty;
            Services = services ?? string.Empty;
            ServiceCount = serviceCount;
            State = state;
            Note = note ?? string.Empty;
        }

        /// <summary>
        /// The opening's mark. Empty when it could not be read; <see cref="Ref"/> still identifies the opening.
        /// </summary>
        public string OpeningMark { get; }

        public ElementRef Ref { get; }
        public string Opening { get; }
        public string Level { get; }
        public string Host { get; }
        public string FireRating { get; }
        public string Services { get; }
        public int ServiceCount { get; }
        public ScanRowState State { get; }

        /// <summary>
        /// Why the row is not clear, or empty when nothing is in question.
        ///
        /// Carried alongside the state rather than derived from it, so a reader does not have to re-parse
        /// a phrase to know what is missing.
        /// </summary>
        public string Note { get; }

        /// <summary>
        /// Any state not listed, Established included, falls to the default wording.
        /// </summary>
        public string StateText
        {
            get
            {
                switch (State)
                {
                    case ScanRowState.Blocked: return "No host";
                    case ScanRowState.NeedsReview: return "Needs review";
                    case ScanRowState.Empty: return "No service";
                    default: return "Established";
                }
            }
        }

        /// <summary>
        /// Whether any of the row's text, its state included, contains the filter term, ignoring case.
        /// An empty term matches every row.
        /// </summary>
        public bool Matches(string term)
        {
            // A blank or whitespace-only term counts as no filter at all.
            if (string.IsNullOrWhiteSpace(term))
            {
                return true;
            }

            // The reference is not searched, and the state is matched on its display text, so
            // "review" finds NeedsReview rows.
            return Contains(OpeningMark, term)
                   || Contains(Opening, term)
                   || Contains(Level, term)
                   || Contains(Host, term)
                   || Contains(FireRating, term)
                   || Contains(Services, term)
                   || Contains(StateText, term)
                   || Contains(Note, term);
        }

        private static bool Contains(string text, string term) =>
            text.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// An unread mark gives a line starting with ": ".
        /// </summary>
        public override string ToString() => OpeningMark + ": " + StateText;
    }
}
