using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Whether the opening categories chosen for a scan let an opening's category through, decided
    /// as the scan itself decides it, so what Scan Model lists is what the scan reads.
    /// </summary>
    public static class ScanOpeningFilter
    {
        /// <summary>
        /// True when <paramref name="category"/> is searched: it is ticked, or nothing is ticked,
        /// because an empty choice means every category to the scan. With no category offered there
        /// was no choice to make, and every opening is searched.
        /// </summary>
        /// <param name="offered">The categories the choice was made from.</param>
        /// <param name="ticked">The categories chosen.</param>
        /// <param name="category">The opening's category.</param>
        public static bool Admits(IReadOnlyList<string> offered, IReadOnlyList<string> ticked, string category)
        {
            if (offered == null)
            {
                throw new ArgumentNullException(nameof(offered));
            }
            if (ticked == null)
            {
                throw new ArgumentNullException(nameof(ticked));
            }

            if (offered.Count == 0 || ticked.Count == 0)
            {
                return true;
            }

            // Compared with case, as the scan compares the saved names: a category the offer did
            // not list cannot have been ticked, so the scan does not read it either.
            foreach (string name in ticked)
            {
                if (string.Equals(name, category, StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
