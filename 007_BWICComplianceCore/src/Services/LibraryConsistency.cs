using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Library;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// The library disagreeing with itself.
    ///
    /// A tested detail is a document, and a document is identified by its reference
    /// within a manufacturer. Two verified records that carry the same document at
    /// the same revision and disclose a different scope are not a superseding
    /// revision — they are two different readings of one document.
    ///
    /// Both are matchable, so a resolver handed the library as it stands resolves an
    /// opening against whichever of them it encounters first: the outcome of a run
    /// depends on the order the records happen to come back in. This reports that.
    ///
    /// It is derived from what is in the records, on demand (see <see cref="TestedSystemHash"/>).
    ///
    /// The two reported cases are kept apart, because they are not the same answer:
    /// a later revision of a document does not contradict the one it supersedes.
    /// What two records at the same revision do say about the same document is that
    /// one of them is wrong, and the report does not decide which.
    /// </summary>
    public static class LibraryConsistency
    {
        /// <summary>
        /// Keyed by record id: the first disagreement found for each record.
        /// Empty when nothing disagrees.
        /// </summary>
        public static IReadOnlyDictionary<string, string> Disagreements(IReadOnlyList<TestedSystem> systems)
        {
            var found = new Dictionary<string, string>(StringComparer.Ordinal);
            // With fewer than two records no pair exists. A null list gives the same empty result
            // instead of throwing.
            if (systems == null || systems.Count < 2)
            {
                return found;
            }

            var groups = new Dictionary<string, List<TestedSystem>>(StringComparer.Ordinal);
            foreach (var system in systems)
            {
                // Only verified records are grouped. Drafts and archived records can never appear
                // in the result, either as the flagged record or as the other party.
                if (system == null || !Matchable(system))
                {
                    continue;
                }

                var key = DocumentKey(system);
                if (key == null)
                {
                    continue;
                }

                if (!groups.TryGetValue(key, out var group))
                {
                    group = new List<TestedSystem>();
                    groups[key] = group;
                }
                group.Add(system);
            }

            foreach (var group in groups.Values)
            {
                Examine(group, found);
            }

            return found;
        }

        /// <summary>
        /// Only a verified record is a statement about what a document tested, so only
        /// a verified record can disagree with one. A draft that happens to carry a
        /// reference another record also carries is not reported.
        /// </summary>
        private static bool Matchable(TestedSystem system)
        {
            return system.LifecycleState == LifecycleState.Verified;
        }

        /// <summary>
        /// The reference together with the manufacturer that owns it.
        ///
        /// A record with no reference at all is not a claim about a document and is not
        /// part of this.
        /// </summary>
        private static string DocumentKey(TestedSystem system)
        {
            if (string.IsNullOrWhiteSpace(system.SystemReference))
            {
                return null;
            }

            // Manufacturer and reference are upper-cased and the reference is trimmed, so "ab-1 "
            // and "AB-1" from the same manufacturer fall into one group. The "|" separator keeps
            // the manufacturer and the reference apart in the key.
            return (system.ManufacturerId ?? string.Empty).ToUpperInvariant()
                + "|" + system.SystemReference.Trim().ToUpperInvariant();
        }

        /// <summary>
        /// Every pair in a group that states different scopes: at the same revision a
        /// contradiction, at different revisions a superseded reading that is still
        /// matchable.
        /// </summary>
        private static void Examine(List<TestedSystem> group, IDictionary<string, string> found)
        {
            if (group.Count < 2)
            {
                return;
            }

            // Every pair in a group is checked, which is quadratic in the size of the group. The
            // order of the records in the input decides which disagreement is found first, and so
            // which warning each record keeps.
            for (var first = 0; first < group.Count - 1; first++)
            {
                for (var second = first + 1; second < group.Count; second++)
                {
                    var a = group[first];
                    var b = group[second];

                    // Scopes are compared through their hash text, using ordinal comparison. Pairs
                    // that state identical scopes are duplicates, not disagreements, and are
                    // skipped whatever their revisions.
                    if (string.Equals(
                        TestedSystemHash.Scope(a),
                        TestedSystemHash.Scope(b),
                        StringComparison.Ordinal))
                    {
                        continue;
                    }

                    // When the revisions are equal, both records are told about the other. Neither
                    // is assumed to be the correct one.
                    if (a.Revision == b.Revision)
                    {
                        Add(found, a, Contradiction(b, a.Revision));
                        Add(found, b, Contradiction(a, b.Revision));
                        continue;
                    }

                    // A later revision supersedes an earlier one; it does not
                    // contradict it. But while both are verified, both are matchable
                    // and either can answer an opening, so each is told about the other.
                    var earlier = a.Revision < b.Revision ? a : b;
                    // ReferenceEquals picks the other record even when the two records are equal
                    // by value.
                    var later = ReferenceEquals(earlier, a) ? b : a;

                    Add(found, earlier, Superseded(later));
                    Add(found, later, Supersedes(earlier));
                }
            }
        }

        private static string Contradiction(TestedSystem other, int revision)
        {
            return $"CONTRADICTS {Name(other)}. Both are revision "
                + revision.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + " of the same document and they state different scopes, so one of them does not describe what was "
                + "tested. Until it is settled, which openings this product calls documented depends on which record "
                + "it happens to prefer.";
        }

        private static string Superseded(TestedSystem later)
        {
            return "A later revision of this document is also verified — " + Name(later) + ", revision "
                + later.Revision.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + " — and states a different scope. Both can be matched, so an opening may be assessed against a "
                + "superseded reading. Archive this one, or record it as superseded.";
        }

        private static string Supersedes(TestedSystem earlier)
        {
            return "An earlier revision of this document is still verified — " + Name(earlier) + ", revision "
                + earlier.Revision.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + " — and states a different scope. Both can be matched, so an opening may be assessed against the "
                + "older reading.";
        }

        private static string Name(TestedSystem system)
        {
            // A blank title falls back to the bare id, so the message never shows empty
            // parentheses.
            return string.IsNullOrWhiteSpace(system.Title)
                ? system.Id
                : system.Id + " (" + system.Title + ")";
        }

        /// <summary>
        /// One warning per record: the first disagreement found for it is the one kept.
        /// </summary>
        private static void Add(IDictionary<string, string> found, TestedSystem system, string warning)
        {
            // The first warning for a record wins. A record that is both contradicted and
            // superseded reports whichever pair was examined first. Records sharing an id share a
            // single entry.
            if (found.ContainsKey(system.Id))
            {
                return;
            }
            found[system.Id] = warning;
        }
    }
}
