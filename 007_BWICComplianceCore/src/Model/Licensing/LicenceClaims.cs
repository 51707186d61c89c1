using System;
using System.Collections.Generic;
using System.Globalization;

namespace BWICCompliance.Core.Model.Licensing {
    /// <summary>
    /// The claims of a licence token whose signature has already been checked, by name: text,
    /// numbers and flags, plus the two maps the licence carries.
    /// </summary>
    public sealed class LicenceClaims {
        private static readonly IReadOnlyDictionary<string, string> NoText = new Dictionary<string, string>();
        private static readonly IReadOnlyDictionary<string, long> NoNumbers = new Dictionary<string, long>();
        private static readonly IReadOnlyDictionary<string, bool> NoFlags = new Dictionary<string, bool>();

        private readonly IReadOnlyDictionary<string, string> _strings;
        private readonly IReadOnlyDictionary<string, long> _numbers;
        private readonly IReadOnlyDictionary<string, bool> _flags;

        /// <summary>Creates the claims; a missing map is read as empty.</summary>
        /// <param name="strings">Claims that hold text.</param>
        /// <param name="numbers">Claims that hold whole numbers.</param>
        /// <param name="flags">Claims that hold true or false.</param>
        /// <param name="checksUsed">The checks used, by project.</param>
        /// <param name="features">Features the licence switches on or off, by key.</param>
        public LicenceClaims(
            IReadOnlyDictionary<string, string> strings,
            IReadOnlyDictionary<string, long> numbers,
            IReadOnlyDictionary<string, bool> flags,
            IReadOnlyDictionary<string, int> checksUsed,
            IReadOnlyDictionary<string, bool> features) {
            _strings = strings ?? NoText;
            _numbers = numbers ?? NoNumbers;
            _flags = flags ?? NoFlags;
            ChecksUsed = checksUsed ?? new Dictionary<string, int>();
            Features = features ?? new Dictionary<string, bool>();
        }

        /// <summary>The checks used, by project.</summary>
        public IReadOnlyDictionary<string, int> ChecksUsed { get; }

        /// <summary>Features the licence switches on or off, by key.</summary>
        public IReadOnlyDictionary<string, bool> Features { get; }

        /// <summary>Whether the token carries the claim at all, of any kind.</summary>
        public bool Names(string name) {
            if (string.IsNullOrEmpty(name)) {
                return false;
            }
            return _strings.ContainsKey(name) || _numbers.ContainsKey(name) || _flags.ContainsKey(name);
        }

        /// <summary>A claim as text, or null when the token does not carry it.</summary>
        public string Text(string name) {
            if (string.IsNullOrEmpty(name)) {
                return null;
            }
            if (_strings.TryGetValue(name, out string text)) {
                return text;
            }
            if (_numbers.TryGetValue(name, out long number)) {
                return number.ToString(CultureInfo.InvariantCulture);
            }
            return null;
        }

        /// <summary>
        /// A claim as a count, or null when it is missing or will not fit. A count written as
        /// text is read as well.
        /// </summary>
        public int? Count(string name) {
            if (string.IsNullOrEmpty(name)) {
                return null;
            }
            long value;
            if (!_numbers.TryGetValue(name, out value)) {
                if (!_strings.TryGetValue(name, out string text)
                    || !long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) {
                    return null;
                }
            }
            return value < int.MinValue || value > int.MaxValue ? (int?)null : (int)value;
        }

        /// <summary>
        /// A claim as a moment: a number is seconds since 1970 UTC, text is an ISO 8601 date.
        /// Null when it is missing or unreadable.
        /// </summary>
        public DateTimeOffset? Moment(string name) {
            if (string.IsNullOrEmpty(name)) {
                return null;
            }
            if (_numbers.TryGetValue(name, out long seconds)) {
                try {
                    return DateTimeOffset.FromUnixTimeSeconds(seconds);
                } catch (ArgumentOutOfRangeException) {
                    return null;
                }
            }
            if (_strings.TryGetValue(name, out string text)
                && DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTimeOffset moment)) {
                return moment;
            }
            return null;
        }
    }
}
