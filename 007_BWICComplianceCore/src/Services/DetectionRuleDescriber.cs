using System;
using System.Collections.Generic;
using System.Text;
using BWICCompliance.Core.Configuration;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Renders a <see cref="DetectionRule"/> as plain English for a person
    /// holding the config file.
    ///
    /// The user-facing settings are regular expressions, which read as
    /// <c>\bHOLE IN WALL\b</c> to the people who have to edit them. This class
    /// recovers "HOLE IN WALL" from that source so
    /// <see cref="DetectionReportWriter"/> can explain what a rule will and will
    /// not match, in words.
    ///
    /// It is deliberately forgiving. A pattern it cannot recognise is quoted
    /// back verbatim rather than guessed at.
    /// </summary>
    public static class DetectionRuleDescriber
    {
        // Markers used while unpicking a pattern back into words.
        private const char SeparatorMarker = '\u0001';   // the collapsed separator run
        /// <summary>
        /// Control characters stand in for separators and optional letters while the pattern is
        /// unpicked; they cannot be confused with regex syntax or with ordinary wording.
        /// </summary>
        private const char OptionalOpen = '\u0002';      // start of an optional character
        private const char OptionalClose = '\u0003';

        private static readonly char[] RegexMetacharacters =
            new[] { '[', ']', '(', ')', '{', '}', '|', '*', '+', '?', '^', '$', '\\', '.' };

        // --- functional constraints ---------------------------------------

        /// <summary>
        /// One line per functional constraint of this rule, in plain English.
        /// A rule lists every constraint it applies, so a reader can see that a
        /// single element had to satisfy the whole list and not just one of the
        /// lines.
        /// </summary>
        /// <remarks>
        /// At least one line is always returned: a rule with no constraints is
        /// stated as matching everything.
        /// </remarks>
        public static IReadOnlyList<string> Describe(DetectionRule rule)
        {
            // Each populated field adds one line; all lines must hold for an element to match.
            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }

            var lines = new List<string>();

            if (rule.Categories.Count > 0)
            {
                lines.Add("Category is " + JoinTerms(HumaniseCategories(rule.Categories)));
            }
            if (rule.FamilyNamePatterns.Count > 0)
            {
                lines.Add("Family name contains " + JoinTerms(HumanisePatterns(rule.FamilyNamePatterns)));
            }
            if (rule.TypeNamePatterns.Count > 0)
            {
                lines.Add("Type name contains " + JoinTerms(HumanisePatterns(rule.TypeNamePatterns)));
            }
            if (rule.WorksetPatterns.Count > 0)
            {
                lines.Add("Workset is " + JoinTerms(HumanisePatterns(rule.WorksetPatterns)));
            }
            if (rule.Parameter != null)
            {
                lines.Add(DescribeParameter(rule.Parameter));
            }

            // Keeps the guarantee of at least one line, so a rule with no criteria is never shown
            // blank.
            if (lines.Count == 0)
            {
                lines.Add("No criteria — this rule would match every element.");
            }

            return lines;
        }

        private static string DescribeParameter(ParameterCondition condition)
        {
            string name = "Parameter '" + condition.Name + "'";
            // An operator with no case here is shown by its enum name so it is still visible.
            switch (condition.Operator)
            {
                case ParameterOperator.Exists:
                    return name + " has any value";
                case ParameterOperator.IsTruthy:
                    return name + " is Yes, True, Y or 1";
                case ParameterOperator.Equals:
                    return name + " is " + JoinTerms(condition.Values);
                case ParameterOperator.Contains:
                    return name + " contains " + JoinTerms(condition.Values);
                case ParameterOperator.Matches:
                    return name + " matches " + JoinTerms(HumanisePatterns(condition.Values));
                default:
                    return name + " (" + condition.Operator + ")";
            }
        }

        // --- exclusions ----------------------------------------------------

        /// <summary>
        /// A single line describing the exclusion patterns, so that it never
        /// reads as a rule of its own in the per-rule table.
        /// </summary>
        public static string DescribeExclusions(IReadOnlyList<string> patterns)
        {
            // A null list is treated the same as an empty one.
            if (patterns == null || patterns.Count == 0)
            {
                return "No names are excluded.";
            }
            return "Excluded whatever else matches: " + JoinTerms(HumanisePatterns(patterns));
        }

        // --- pattern -> words ----------------------------------------------

        private static IReadOnlyList<string> HumanisePatterns(IReadOnlyList<string> patterns)
        {
            var human = new List<string>(patterns.Count);
            foreach (string pattern in patterns)
            {
                // Fall back to the pattern verbatim when it cannot be read as
                // words: the user can still read it, and is no worse off.
                human.Add(HumanisePattern(pattern) ?? pattern);
            }
            return human;
        }

        /// <summary>
        /// Renders one pattern as its literal wording, or <c>null</c> when the
        /// pattern does not have the shape of plain words.
        /// </summary>
        internal static string HumanisePattern(string pattern)
        {
            if (string.IsNullOrWhiteSpace(pattern))
            {
                return null;
            }

            // 1. Unwrap the case flag and word boundaries around the body,
            //    whichever spelling was used.
            string body = pattern;
            // These are literal text replacements, not regex parsing, so only these exact
            // spellings of the case flag and word boundaries are removed.
            body = body.Replace("(?i)", string.Empty);
            body = body.Replace("(?<![A-Za-z0-9])", string.Empty);
            body = body.Replace("(?![A-Za-z0-9])", string.Empty);
            body = body.Replace("\\b", string.Empty);

            // 2. Turn each separator run into one marker.
            body = body.Replace("[\\s_-]*", SeparatorMarker.ToString());
            // Each separator spelling becomes the same marker, so "HOLE[\s_-]*IN" and "HOLE\s+IN"
            // both read "HOLE IN".
            body = body.Replace("[\\s_-]+", SeparatorMarker.ToString());
            body = body.Replace("\\s*", SeparatorMarker.ToString());
            body = body.Replace("\\s+", SeparatorMarker.ToString());

            // 3. "x?" marks a single optional letter; mark it for display.
            var collapsed = new StringBuilder(body.Length);
            // Only a letter followed by "?" is treated as optional, so "S?" shows as "(S)"; a "?"
            // after anything else remains and makes step 4 reject the pattern.
            for (int i = 0; i < body.Length; i++)
            {
                if (i + 1 < body.Length && body[i + 1] == '?' && char.IsLetter(body[i]))
                {
                    collapsed.Append(OptionalOpen).Append(body[i]).Append(OptionalClose);
                    // Skips the "?" that has just been consumed.
                    i++;
                }
                else
                {
                    collapsed.Append(body[i]);
                }
            }
            // Step 4 has to run after the markers are in place, because any bracket or backslash
            // still present means an unrecognised construct.
            body = collapsed.ToString();

            // 4. Anything left that is a regex metacharacter means this pattern
            //    is not plain words (a range class, a digit test, an anchor, a
            //    group). Refuse to describe it.
            if (body.IndexOfAny(RegexMetacharacters) >= 0)
            {
                return null;
            }

            // 5. What remains is the wording the user wrote.
            body = body.Replace(SeparatorMarker.ToString(), " ")
                       .Replace(OptionalOpen.ToString(), "(")
                       .Replace(OptionalClose.ToString(), ")");
            // Trimming removes markers that came from leading or trailing separators.
            body = body.Trim();

            // A pattern made only of flags and boundaries leaves nothing, so null sends the caller
            // back to the pattern verbatim.
            return body.Length == 0 ? null : body;
        }

        // --- Revit enum name -> words --------------------------------------

        /// <summary>
        /// Expands a category enum member name into words: "OST_Walls" becomes
        /// "Walls", "DetailComponents" becomes "Detail Components".
        /// </summary>
        internal static string HumaniseCategory(string builtInCategory)
        {
            if (string.IsNullOrWhiteSpace(builtInCategory))
            {
                // Blank input becomes an empty term rather than throwing.
                return string.Empty;
            }

            string name = builtInCategory.Trim();

            // Revit's own prefix, so "OST_Walls" reads as "Walls".
            if (name.StartsWith("OST_", StringComparison.OrdinalIgnoreCase))
            {
                // Four is the length of "OST_".
                name = name.Substring(4);
            }

            var words = new StringBuilder(name.Length + 8);
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];

                if (i > 0 && char.IsUpper(c))
                {
                    // A run of capitals stays together until the last capital, which starts the
                    // next word when a lowercase letter follows it.
                    bool boundary =
                        // any capital not preceded by a capital: "urnFixtures" -> "urn Fixtures"
                        !char.IsUpper(name[i - 1]) ||
                        // the last letter of an acronym: "HVACZones" -> "HVAC Zones".
                        (i + 1 < name.Length && char.IsLower(name[i + 1]));

                    if (boundary)
                    {
                        words.Append(' ');
                    }
                }

                words.Append(c);
            }

            return words.ToString();
        }

        private static IReadOnlyList<string> HumaniseCategories(IReadOnlyList<string> categories)
        {
            var human = new List<string>(categories.Count);
            foreach (string category in categories)
            {
                human.Add(HumaniseCategory(category));
            }
            return human;
        }

        // --- joining -------------------------------------------------------

        /// <summary>
        /// "A", "A or B", "A, B or C". Capped at eight terms so a rule with a
        /// long list of materials cannot flood the report: the full list is in
        /// the configuration file and the brief is what a reader needs first.
        /// </summary>
        private static string JoinTerms(IReadOnlyList<string> terms)
        {
            // JoinTerms never returns an empty string, so a line such as "Category is" always ends
            // with something.
            if (terms.Count == 0)
            {
                return "(nothing)";
            }
            if (terms.Count == 1)
            {
                return terms[0];
            }

            const int cap = 8;
            int shown = Math.Min(terms.Count, cap);

            var sb = new StringBuilder();
            for (int i = 0; i < shown; i++)
            {
                if (i > 0)
                {
                    // " or " goes before the last term only when the whole list is shown; a capped
                    // list ends with a "more" count instead. For example, ten terms show eight and
                    // then ", and 2 more".
                    sb.Append(i == shown - 1 && terms.Count <= cap ? " or " : ", ");
                }
                sb.Append(terms[i]);
            }
            if (terms.Count > cap)
            {
                sb.Append(", and ").Append(terms.Count - cap).Append(" more");
            }
            return sb.ToString();
        }
    }
}
