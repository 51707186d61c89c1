using System;
using System.Text.RegularExpressions;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Identifiers for library records.
    ///
    /// A record's id has to be greppable and has to still be there after a year, but
    /// it is not a promise: the library is the operator's, and an operator can rename
    /// one. Revisions are a chain of records, not a field that is updated in place,
    /// because a changed value would silently change a past matching result.
    /// </summary>
    public static class LibraryIds
    {
        private static readonly Regex RevisionSuffix = new Regex(
            @"-r(?<n>\d+)$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// The next revision's id: the same minus any revision suffix already there,
        /// with "-r{next}" appended.
        /// </summary>
        public static string NextRevisionId(string currentId, int nextRevision)
        {
            if (string.IsNullOrWhiteSpace(currentId))
            {
                throw new ArgumentException("An id is required.", nameof(currentId));
            }
            // Revision 1 is the unsuffixed original, so the first id this can produce is -r2.
            if (nextRevision < 2)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(nextRevision),
                    "A revision id starts at r2; revision 1 is the original record.");
            }

            // Any existing -rN suffix is stripped before the new one is added, so revisions never
            // stack. For example, "abc-r2" with next revision 3 becomes "abc-r3", not "abc-r2-r3".
            // The match ignores case, so "-R2" is stripped too.
            var stem = RevisionSuffix.Replace(currentId.Trim(), string.Empty);
            return stem + "-r" + nextRevision.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The preferred id if it is free, otherwise the preferred id with a numeric
        /// suffix. Never reuses an id that already exists.
        /// </summary>
        public static string MakeUnique(string preferred, Func<string, bool> exists)
        {
            if (exists == null) throw new ArgumentNullException(nameof(exists));

            if (!exists(preferred))
            {
                return preferred;
            }

            // Numbered suffixes start at -2 because the bare id counts as the first. After 998
            // tries the search stops and falls back to a random suffix.
            for (var suffix = 2; suffix < 1000; suffix++)
            {
                var candidate = preferred + "-" + suffix.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (!exists(candidate))
                {
                    return candidate;
                }
            }

            // Eight hex characters of a new GUID make a clash unlikely, but this id is not checked
            // against exists.
            return preferred + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
