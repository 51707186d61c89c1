using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Says what is in an opening that the scan reports as blank, from the elements in the
    /// categories the scan does not search.
    /// </summary>
    /// <remarks>
    /// Blank means nothing the scan searched overlaps the opening. An opening that a cable basket
    /// modelled as a generic family runs through is blank by that rule and is not empty, and the
    /// remedy is to search that category, not to look for a service in the wrong place. The test is
    /// the broad phase's own: the element's box within the margin of the opening's box.
    /// </remarks>
    public static class BlankOpeningProbe
    {
        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        /// <summary>How many elements a note names by family and type before it only counts them.</summary>
        private const int NamedExamples = 3;

        /// <summary>
        /// One note per blank opening that something unsearched overlaps, keyed by the opening's
        /// unique id. An opening nothing overlaps, or one with no box, has no entry.
        /// </summary>
        /// <param name="blank">The openings reported as blank.</param>
        /// <param name="noticed">The elements in the categories the scan skips.</param>
        /// <param name="marginMillimetres">The broad-phase margin, so this looks as far as the search did.</param>
        /// <param name="categoryCount">How many categories the scan did search, for the note.</param>
        public static IReadOnlyDictionary<string, string> Explain(
            IReadOnlyList<BwicOpening> blank,
            IReadOnlyList<NoticedElement>? noticed,
            double marginMillimetres,
            int categoryCount)
        {
            if (blank == null)
            {
                throw new ArgumentNullException(nameof(blank));
            }

            var findings = new Dictionary<string, string>(StringComparer.Ordinal);
            if (noticed == null || noticed.Count == 0 || blank.Count == 0)
            {
                return findings;
            }

            // An opening is itself an element in a category the scan does not search, and it lies
            // within its own box, so the openings are left out of what is noticed in them.
            var openings = new HashSet<ElementRef>();
            foreach (BwicOpening opening in blank)
            {
                if (opening?.Ref != null)
                {
                    openings.Add(opening.Ref);
                }
            }

            var elements = new List<NoticedElement>(noticed.Count);
            foreach (NoticedElement element in noticed)
            {
                if (element != null && !openings.Contains(element.Ref))
                {
                    elements.Add(element);
                }
            }

            SpatialIndex<NoticedElement> index = SpatialIndex<NoticedElement>.Build(elements, e => e.BoundingBox);
            Length margin = Length.FromMillimetres(Math.Max(0d, marginMillimetres));

            foreach (BwicOpening opening in blank)
            {
                if (opening?.BoundingBox is null || string.IsNullOrEmpty(opening.Ref?.UniqueId))
                {
                    continue;
                }

                IReadOnlyList<NoticedElement> inside = index.Query(opening.BoundingBox.Value, margin);
                if (inside.Count == 0)
                {
                    continue;
                }

                findings[opening.Ref.UniqueId] = Describe(inside, categoryCount);
            }

            return findings;
        }

        private static string Describe(IReadOnlyList<NoticedElement> inside, int categoryCount)
        {
            // Categories are listed with their counts in the order first met, so the note reads the
            // same on every run of the same model.
            var counts = new Dictionary<string, int>(StringComparer.Ordinal);
            var order = new List<string>();
            foreach (NoticedElement element in inside)
            {
                string category = string.IsNullOrWhiteSpace(element.CategoryName) ? "(no category)" : element.CategoryName;
                if (!counts.ContainsKey(category))
                {
                    counts[category] = 0;
                    order.Add(category);
                }

                counts[category]++;
            }

            var parts = new List<string>(order.Count);
            foreach (string category in order)
            {
                parts.Add(category + " (" + counts[category].ToString(Culture) + ")");
            }

            var examples = new List<string>();
            for (int i = 0; i < inside.Count && examples.Count < NamedExamples; i++)
            {
                string named = Name(inside[i]);
                if (named.Length > 0 && !examples.Contains(named))
                {
                    examples.Add(named);
                }
            }

            var text = new StringBuilder(240);
            text.Append("Reported blank because nothing in the ")
                .Append(categoryCount.ToString(Culture))
                .Append(categoryCount == 1 ? " category" : " categories")
                .Append(" the scan searches passes through it, but ")
                .Append(inside.Count.ToString(Culture))
                .Append(inside.Count == 1 ? " element" : " elements")
                .Append(" in categories it does not search ")
                .Append(inside.Count == 1 ? "overlaps" : "overlap")
                .Append(" it: ")
                .Append(string.Join(", ", parts));

            if (examples.Count > 0)
            {
                text.Append(" - ").Append(string.Join("; ", examples));
            }

            text.Append(". If they pass through the opening, tick their category under Scan Model and scan again.");
            return text.ToString();
        }

        private static string Name(NoticedElement element)
        {
            string family = element.FamilyName ?? string.Empty;
            string type = element.TypeName ?? string.Empty;
            if (family.Length == 0)
            {
                return type;
            }

            return type.Length == 0 || string.Equals(family, type, StringComparison.Ordinal)
                ? family
                : family + ": " + type;
        }
    }
}
