using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// A fire rating read from text by <see cref="FireRatingParser"/>: how long each stated
    /// criterion holds, or a bare duration with no criteria, or a statement that there is no
    /// rating. A rating that could not be read keeps its text and is not usable.
    /// </summary>
    public sealed class FireRating {
        /// <summary>Criteria that belong to the construction itself, never to a penetration seal.</summary>
        internal const FireCriteria ConstructionOnly =
            FireCriteria.LoadBearing | FireCriteria.Leakage | FireCriteria.StructuralStability;

        /// <summary>The single criteria, in the order a classification writes them.</summary>
        private static readonly FireCriteria[] Order = {
            FireCriteria.StructuralStability, FireCriteria.LoadBearing, FireCriteria.Integrity,
            FireCriteria.Insulation, FireCriteria.Radiation, FireCriteria.Leakage
        };

        private readonly IReadOnlyDictionary<FireCriteria, int> _durations;
        private readonly bool _writtenAsBs476;

        internal FireRating(
            string rawValue,
            ParseConfidence confidence,
            IReadOnlyDictionary<FireCriteria, int>? durations,
            int? minutes,
            bool statesNoRating,
            bool writtenAsBs476 = false) {
            RawValue = rawValue ?? string.Empty;
            Confidence = confidence;
            _durations = durations ?? new Dictionary<FireCriteria, int>();
            StatesNoRating = statesNoRating;
            _writtenAsBs476 = writtenAsBs476;

            var criteria = FireCriteria.None;
            foreach (FireCriteria criterion in _durations.Keys) {
                criteria |= criterion;
            }
            Criteria = criteria;
            // With criteria stated, the whole classification holds for as long as its shortest
            // criterion does: "E 120 / EI 60" is 60 minutes of everything it states.
            Minutes = _durations.Count > 0 ? _durations.Values.Min() : minutes;
        }

        /// <summary>The text the rating was read from, as given.</summary>
        public string RawValue { get; }

        /// <summary>How well the text was understood.</summary>
        public ParseConfidence Confidence { get; }

        /// <summary>Every criterion the rating states; None for a bare duration.</summary>
        public FireCriteria Criteria { get; }

        /// <summary>
        /// How long the whole rating holds, in minutes: the shortest stated criterion, or the bare
        /// duration. Null when nothing usable was read.
        /// </summary>
        public int? Minutes { get; }

        /// <summary>True when the text says there is no fire rating, e.g. "N/A" or "not rated".</summary>
        public bool StatesNoRating { get; }

        /// <summary>True when a duration was read; a statement of no rating is not usable as a rating.</summary>
        public bool IsUsable => !StatesNoRating && Minutes.HasValue;

        /// <summary>True when the rating names its criteria rather than giving a duration alone.</summary>
        public bool HasStatedCriteria => Criteria != FireCriteria.None;

        /// <summary>
        /// The minutes a single criterion holds for, or null when the rating does not state it.
        /// Insulation (I) implies radiation (W) for the same time.
        /// </summary>
        public int? MinutesFor(FireCriteria criterion) {
            if (_durations.TryGetValue(criterion, out int minutes)) {
                return minutes;
            }
            if (criterion == FireCriteria.Radiation && _durations.TryGetValue(FireCriteria.Insulation, out int insulated)) {
                return insulated;
            }
            return null;
        }

        /// <summary>The same reading at another confidence.</summary>
        internal FireRating AtConfidence(ParseConfidence confidence) =>
            new FireRating(RawValue, confidence, _durations, HasStatedCriteria ? null : Minutes, StatesNoRating, _writtenAsBs476);

        /// <summary>
        /// Whether this rating covers <paramref name="required"/>. True when it holds every
        /// criterion the requirement asks of a seal for at least as long; False when it is
        /// shorter or lacks one; Indeterminate when either side cannot be read or states a
        /// duration without criteria and the durations alone do not decide it, or when the
        /// requirement states only the construction's own criteria. The construction's
        /// own criteria (load-bearing, leakage, stability) are not compared.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="required"/> is null.</exception>
        public Trilean Meets(FireRating required) {
            if (required == null) {
                throw new ArgumentNullException(nameof(required));
            }

            // Nothing required is always covered; a seal with no rating covers no requirement.
            if (required.StatesNoRating) {
                return Trilean.True;
            }
            if (!required.IsUsable) {
                return Trilean.Indeterminate;
            }
            if (StatesNoRating) {
                return Trilean.False;
            }
            if (!IsUsable) {
                return Trilean.Indeterminate;
            }

            FireCriteria needed = required.Criteria & ~ConstructionOnly;
            // A requirement of the construction's own criteria alone states nothing a seal is compared on.
            if (needed == FireCriteria.None && required.HasStatedCriteria) {
                return Trilean.Indeterminate;
            }
            if (needed == FireCriteria.None || !HasStatedCriteria) {
                // Durations alone can only say no: 60 minutes of anything does not cover 120
                // minutes, but 120 minutes of an unnamed criterion may not be insulation.
                return Longest() < required.LongestOf(needed) ? Trilean.False : Trilean.Indeterminate;
            }

            foreach (FireCriteria criterion in Order) {
                if ((needed & criterion) == 0) {
                    continue;
                }
                int? held = MinutesFor(criterion);
                if (held == null || held.Value < required.MinutesFor(criterion)!.Value) {
                    return Trilean.False;
                }
            }
            return Trilean.True;
        }

        /// <summary>
        /// Names the criteria in words, e.g. "Load-bearing capacity (R) and smoke leakage (S)";
        /// the first word is capitalised so the text can open a sentence.
        /// </summary>
        public static string FormatCriteria(FireCriteria criteria) {
            var words = new List<string>();
            foreach (FireCriteria criterion in Order) {
                if ((criteria & criterion) != 0) {
                    words.Add(Describe(criterion));
                }
            }
            if (words.Count == 0) {
                return "No criteria";
            }

            string text = words.Count == 1
                ? words[0]
                : string.Join(", ", words.Take(words.Count - 1)) + " and " + words[words.Count - 1];
            return char.ToUpperInvariant(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// The rating in standard form: "EI 60", "EI 60 / E 120", "-/60/60", "60 min", or the
        /// text as given when it could not be read.
        /// </summary>
        public override string ToString() {
            if (StatesNoRating) {
                return "not fire rated";
            }
            if (!IsUsable) {
                return RawValue.Trim().Length == 0 ? "(blank)" : RawValue.Trim();
            }
            if (!HasStatedCriteria) {
                return Minutes!.Value.ToString(CultureInfo.InvariantCulture) + " min";
            }
            if (_writtenAsBs476) {
                return Figure(FireCriteria.StructuralStability) + "/" + Figure(FireCriteria.Integrity) + "/" + Figure(FireCriteria.Insulation);
            }

            // One group per distinct duration, shortest first, each naming every criterion that
            // lasts at least that long: E 120 with I 60 gives "EI 60 / E 120".
            var groups = new List<string>();
            foreach (int duration in _durations.Values.Distinct().OrderBy(d => d)) {
                var letters = new StringBuilder();
                bool leakage = false;
                foreach (FireCriteria criterion in Order) {
                    if (!_durations.TryGetValue(criterion, out int minutes) || minutes < duration) {
                        continue;
                    }
                    if (criterion == FireCriteria.Leakage) {
                        leakage = true;
                    }
                    else {
                        letters.Append(Letter(criterion));
                    }
                }
                string number = duration.ToString(CultureInfo.InvariantCulture);
                groups.Add(letters.Length == 0
                    ? "S " + number
                    : letters + " " + number + (leakage ? "-S" : string.Empty));
            }
            return string.Join(" / ", groups);
        }

        private int Longest() => _durations.Count > 0 ? _durations.Values.Max() : Minutes!.Value;

        private int LongestOf(FireCriteria criteria) {
            int longest = 0;
            bool any = false;
            foreach (var pair in _durations) {
                if ((criteria & pair.Key) != 0) {
                    longest = Math.Max(longest, pair.Value);
                    any = true;
                }
            }
            return any ? longest : Longest();
        }

        private string Figure(FireCriteria criterion) {
            int? minutes = MinutesFor(criterion);
            return minutes.HasValue ? minutes.Value.ToString(CultureInfo.InvariantCulture) : "-";
        }

        private static string Letter(FireCriteria criterion) {
            switch (criterion) {
                case FireCriteria.LoadBearing: return "R";
                case FireCriteria.Integrity: return "E";
                case FireCriteria.Insulation: return "I";
                case FireCriteria.Radiation: return "W";
                case FireCriteria.Leakage: return "S";
                default: return string.Empty;
            }
        }

        private static string Describe(FireCriteria criterion) {
            switch (criterion) {
                case FireCriteria.LoadBearing: return "load-bearing capacity (R)";
                case FireCriteria.Integrity: return "integrity (E)";
                case FireCriteria.Insulation: return "insulation (I)";
                case FireCriteria.Radiation: return "radiation (W)";
                case FireCriteria.Leakage: return "smoke leakage (S)";
                case FireCriteria.StructuralStability: return "stability";
                default: return criterion.ToString();
            }
        }
    }
}
