using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// Reads a fire rating from the text a model or a tested system states. It never guesses
    /// beyond what the text says: a duration with no criteria stays without criteria, and text
    /// it cannot read comes back unusable with the text kept, never as zero.
    /// </summary>
    /// <remarks>
    /// How well each reading is understood:
    /// <list type="bullet">
    /// <item>Exact: a classification in standard form, "EI 120", "E 120 / EI 60", or a BS 476
    /// triple "-/60/60".</item>
    /// <item>High: a classification needing minor interpretation: "ei120", "EI-120 mins",
    /// "EI2 60-Sa". An insulation class, I1 or I2, is read only when a space or hyphen follows
    /// it, so "EI120" is EI for 120 minutes.</item>
    /// <item>Medium: a duration alone: "120", "120 min", "2 hr", "FR 60".</item>
    /// <item>Low: a classification or a duration read out of prose.</item>
    /// <item>Failed: nothing could be read.</item>
    /// </list>
    /// </remarks>
    public static class FireRatingParser {
        /// <summary>The longest duration accepted, in minutes; anything longer is not a fire rating.</summary>
        private const int LongestMinutes = 600;

        /// <summary>A bare number below this could be hours as well as minutes, so it is not read.</summary>
        private const int ShortestBareMinutes = 10;

        private static readonly HashSet<string> NoRatingWords = new HashSet<string>(StringComparer.Ordinal) {
            "NONE", "N/A", "NA", "NIL", "0", "-", "--", "-/-/-", "NOT RATED", "NON RATED", "NON-RATED", "UNRATED",
            "NOT FIRE RATED", "NON FIRE RATED", "NON-FIRE RATED", "NO RATING", "NO FIRE RATING", "NOT APPLICABLE"
        };

        private static readonly Regex ExactPart = new Regex(
            @"^(?<letters>R?E?I?W?) (?<minutes>\d+)(?<leakage>-S)?$", RegexOptions.CultureInvariant);

        private static readonly Regex Bs476 = new Regex(
            @"^(?<stability>\d+|-)\s*/\s*(?<integrity>\d+|-)\s*/\s*(?<insulation>\d+|-)$", RegexOptions.CultureInvariant);

        private static readonly Regex Separators = new Regex(
            @"\s*[/,;+&]\s*|\s+AND\s+", RegexOptions.CultureInvariant);

        private static readonly Regex LoosePart = new Regex(
            @"^(?<letters>(?:[REIW](?:[12](?=[\s_-]))?)+)\s*[-_]?\s*(?<minutes>\d+)\s*(?:MINUTES|MINS|MIN|')?(?<suffixes>(?:\s*-?\s*(?:SA|SM|S|C\d?|M))*)$",
            RegexOptions.CultureInvariant);

        private static readonly Regex Duration = new Regex(
            @"^(?:FR\s*-?\s*)?(?<number>\d+(?:\.\d+)?)\s*(?<unit>MINUTES|MINS|MIN|'|HOURS|HOUR|HRS|HR|H)?$",
            RegexOptions.CultureInvariant);

        private static readonly Regex ProseClassification = new Regex(
            @"(?<![A-Z0-9])(?<letters>(?:[REIW](?:[12](?=[ -]))?){1,4})[ -]?(?<minutes>\d{2,3})(?![0-9]|\.[0-9])",
            RegexOptions.CultureInvariant);

        private static readonly Regex ProseDuration = new Regex(
            @"(?<![A-Z0-9.])(?<number>\d+(?:\.\d+)?|ONE|TWO|THREE|FOUR)\s*-?\s*(?<unit>MINUTES|MINUTE|MINS|MIN|HOURS|HOUR|HRS|HR)(?![A-Z])",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// Reads <paramref name="text"/> as a fire rating. Never throws: null or blank text comes
        /// back as a failed reading.
        /// </summary>
        /// <param name="text">The stated rating.</param>
        /// <param name="ceiling">The most confidence the reading may claim, for text whose own
        /// source is uncertain; null leaves the reading's confidence as it is.</param>
        public static FireRating Parse(string? text, ParseConfidence? ceiling = null) {
            FireRating rating = Read(text ?? string.Empty);
            if (ceiling.HasValue && rating.IsUsable && ceiling.Value < rating.Confidence) {
                return rating.AtConfidence(ceiling.Value);
            }
            return rating;
        }

        private static FireRating Read(string raw) {
            string trimmed = raw.Trim();
            if (trimmed.Length == 0) {
                return Failed(raw);
            }

            string upper = Regex.Replace(trimmed.ToUpperInvariant(), @"\s+", " ").TrimEnd('.');
            if (NoRatingWords.Contains(upper)) {
                return new FireRating(raw, ParseConfidence.Exact, null, null, statesNoRating: true);
            }

            return TryExact(raw, trimmed)
                ?? TryBs476(raw, upper)
                ?? TryLoose(raw, upper)
                ?? TryDuration(raw, upper)
                ?? TryProse(raw, upper)
                ?? Failed(raw);
        }

        /// <summary>"EI 120", "E 120 / EI 60", "EI 60-S": standard form, letters in order, one space.</summary>
        private static FireRating? TryExact(string raw, string trimmed) {
            var durations = new Dictionary<FireCriteria, int>();
            foreach (string part in trimmed.Split(new[] { " / " }, StringSplitOptions.None)) {
                Match match = ExactPart.Match(part);
                if (!match.Success || match.Groups["letters"].Value.Length == 0
                    || !TryMinutes(match.Groups["minutes"].Value, out int minutes)
                    || !AddLetters(durations, match.Groups["letters"].Value, minutes)) {
                    return null;
                }
                if (match.Groups["leakage"].Success) {
                    Add(durations, FireCriteria.Leakage, minutes);
                }
            }
            return new FireRating(raw, ParseConfidence.Exact, durations, null, statesNoRating: false);
        }

        /// <summary>"60/60/60" or "-/60/30": BS 476 stability, integrity and insulation.</summary>
        private static FireRating? TryBs476(string raw, string upper) {
            Match match = Bs476.Match(upper);
            if (!match.Success) {
                return null;
            }

            var durations = new Dictionary<FireCriteria, int>();
            if (!Figure(match.Groups["stability"].Value, FireCriteria.StructuralStability, durations)
                || !Figure(match.Groups["integrity"].Value, FireCriteria.Integrity, durations)
                || !Figure(match.Groups["insulation"].Value, FireCriteria.Insulation, durations)) {
                return null;
            }
            // "-/-/-" was taken as no rating before this, so at least one figure is present.
            return new FireRating(raw, ParseConfidence.Exact, durations, null, statesNoRating: false, writtenAsBs476: true);
        }

        /// <summary>A classification spelled loosely: any case, no space, a hyphen, "mins", I1/I2, -C or -Sa suffixes.</summary>
        private static FireRating? TryLoose(string raw, string upper) {
            var durations = new Dictionary<FireCriteria, int>();
            foreach (string part in Separators.Split(upper)) {
                Match match = LoosePart.Match(part.Trim());
                if (!match.Success
                    || !TryMinutes(match.Groups["minutes"].Value, out int minutes)
                    || !AddLetters(durations, match.Groups["letters"].Value, minutes)) {
                    return null;
                }
                // Sa and Sm are smoke leakage; C (self-closing) and M (mechanical) are not criteria
                // a seal is compared on and are passed over.
                if (match.Groups["suffixes"].Value.Replace(" ", string.Empty).Replace("-", string.Empty).Contains("S")) {
                    Add(durations, FireCriteria.Leakage, minutes);
                }
            }
            return durations.Count == 0 ? null : new FireRating(raw, ParseConfidence.High, durations, null, statesNoRating: false);
        }

        /// <summary>A duration alone: "120", "120 min", "2 hr", "1.5 hours", "FR 60".</summary>
        private static FireRating? TryDuration(string raw, string upper) {
            Match match = Duration.Match(upper);
            if (!match.Success) {
                return null;
            }
            string unit = match.Groups["unit"].Value;
            if (unit.Length == 0 && (!double.TryParse(match.Groups["number"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out double bare) || bare < ShortestBareMinutes)) {
                return null;
            }
            if (!TryDuration(match.Groups["number"].Value, unit, out int minutes)) {
                return null;
            }
            return new FireRating(raw, ParseConfidence.Medium, null, minutes, statesNoRating: false);
        }

        /// <summary>
        /// A classification or a duration inside a sentence: "rated EI 60 to BS EN 1366-3",
        /// "provides 2 hours' fire resistance". Several different durations are not chosen
        /// between: that text is not read.
        /// </summary>
        private static FireRating? TryProse(string raw, string upper) {
            var durations = new Dictionary<FireCriteria, int>();
            foreach (Match match in ProseClassification.Matches(upper)) {
                if (TryMinutes(match.Groups["minutes"].Value, out int minutes)) {
                    // A word that only looks like letters, e.g. "WIRE 60", is not in standard order
                    // and is skipped.
                    var candidate = new Dictionary<FireCriteria, int>();
                    if (AddLetters(candidate, match.Groups["letters"].Value, minutes)) {
                        foreach (var pair in candidate) {
                            Add(durations, pair.Key, pair.Value);
                        }
                    }
                }
            }
            if (durations.Count > 0) {
                return new FireRating(raw, ParseConfidence.Low, durations, null, statesNoRating: false);
            }

            int? found = null;
            foreach (Match match in ProseDuration.Matches(upper)) {
                if (!TryDuration(match.Groups["number"].Value, match.Groups["unit"].Value, out int minutes)) {
                    continue;
                }
                if (found.HasValue && found.Value != minutes) {
                    return null;
                }
                found = minutes;
            }
            return found.HasValue ? new FireRating(raw, ParseConfidence.Low, null, found, statesNoRating: false) : null;
        }

        /// <summary>
        /// Adds each letter's criterion at <paramref name="minutes"/>. Letters must be in the
        /// standard order R, E, I, W, each at most once; I1 and I2 are insulation.
        /// </summary>
        private static bool AddLetters(Dictionary<FireCriteria, int> durations, string letters, int minutes) {
            const string order = "REIW";
            int last = -1;
            foreach (char letter in letters) {
                if (letter == '1' || letter == '2') {
                    if (last != order.IndexOf('I')) {
                        return false;
                    }
                    continue;
                }
                int position = order.IndexOf(letter);
                if (position <= last) {
                    return false;
                }
                last = position;
            }
            if (last < 0) {
                return false;
            }

            foreach (char letter in letters) {
                switch (letter) {
                    case 'R': Add(durations, FireCriteria.LoadBearing, minutes); break;
                    case 'E': Add(durations, FireCriteria.Integrity, minutes); break;
                    case 'I': Add(durations, FireCriteria.Insulation, minutes); break;
                    case 'W': Add(durations, FireCriteria.Radiation, minutes); break;
                }
            }
            return true;
        }

        /// <summary>A criterion stated twice holds for the longer time: "EI 60 / E 120" is E for 120.</summary>
        private static void Add(Dictionary<FireCriteria, int> durations, FireCriteria criterion, int minutes) {
            durations[criterion] = durations.TryGetValue(criterion, out int earlier) ? Math.Max(earlier, minutes) : minutes;
        }

        private static bool Figure(string text, FireCriteria criterion, Dictionary<FireCriteria, int> durations) {
            if (text == "-") {
                return true;
            }
            if (!TryMinutes(text, out int minutes)) {
                return false;
            }
            durations[criterion] = minutes;
            return true;
        }

        private static bool TryMinutes(string digits, out int minutes) =>
            int.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out minutes)
            && minutes > 0 && minutes <= LongestMinutes;

        /// <summary>A number and its unit as whole minutes; no unit means minutes.</summary>
        private static bool TryDuration(string number, string unit, out int minutes) {
            minutes = 0;
            double value;
            switch (number) {
                case "ONE": value = 1; break;
                case "TWO": value = 2; break;
                case "THREE": value = 3; break;
                case "FOUR": value = 4; break;
                default:
                    if (!double.TryParse(number, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value)) {
                        return false;
                    }
                    break;
            }

            double inMinutes = unit.StartsWith("H", StringComparison.Ordinal) ? value * 60d : value;
            // Only whole minutes: 1.5 hours is 90, but 90.5 minutes is not a rating.
            if (Math.Abs(inMinutes - Math.Round(inMinutes)) > 1e-9) {
                return false;
            }
            minutes = (int)Math.Round(inMinutes);
            return minutes > 0 && minutes <= LongestMinutes;
        }

        private static FireRating Failed(string raw) =>
            new FireRating(raw, ParseConfidence.Failed, null, null, statesNoRating: false);
    }
}
