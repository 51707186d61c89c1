using System;
using System.Collections.Generic;
using System.Text.Json;

namespace DalviRo.Licensing
{
    /// <summary>
    /// The claims of a licence token's payload, sorted by kind: text, whole numbers, true/false,
    /// and the objects that map names to numbers or to flags. Read only after the signature holds.
    /// </summary>
    public sealed class TokenClaims
    {
        private static readonly IReadOnlyDictionary<string, long> NoNumbers = new Dictionary<string, long>();
        private static readonly IReadOnlyDictionary<string, bool> NoFlags = new Dictionary<string, bool>();

        private readonly IReadOnlyDictionary<string, JsonElement> _objects;

        private TokenClaims(
            IReadOnlyDictionary<string, string> strings,
            IReadOnlyDictionary<string, long> numbers,
            IReadOnlyDictionary<string, bool> flags,
            IReadOnlyDictionary<string, JsonElement> objects)
        {
            Strings = strings;
            Numbers = numbers;
            Flags = flags;
            _objects = objects;
        }

        /// <summary>Claims that hold text.</summary>
        public IReadOnlyDictionary<string, string> Strings { get; }

        /// <summary>Claims that hold whole numbers; fractions and numbers beyond a long are left out.</summary>
        public IReadOnlyDictionary<string, long> Numbers { get; }

        /// <summary>Claims that hold true or false.</summary>
        public IReadOnlyDictionary<string, bool> Flags { get; }

        /// <summary>Sorts the payload's top-level claims by kind. Arrays and nulls are left out.</summary>
        public static TokenClaims Read(JsonElement payload)
        {
            var strings = new Dictionary<string, string>(StringComparer.Ordinal);
            var numbers = new Dictionary<string, long>(StringComparer.Ordinal);
            var flags = new Dictionary<string, bool>(StringComparer.Ordinal);
            var objects = new Dictionary<string, JsonElement>(StringComparer.Ordinal);

            if (payload.ValueKind == JsonValueKind.Object)
            {
                foreach (var claim in payload.EnumerateObject())
                {
                    long number;
                    switch (claim.Value.ValueKind)
                    {
                        case JsonValueKind.String:
                            strings[claim.Name] = claim.Value.GetString();
                            break;
                        case JsonValueKind.Number:
                            if (claim.Value.TryGetInt64(out number))
                                numbers[claim.Name] = number;
                            break;
                        case JsonValueKind.True:
                        case JsonValueKind.False:
                            flags[claim.Name] = claim.Value.GetBoolean();
                            break;
                        case JsonValueKind.Object:
                            objects[claim.Name] = claim.Value.Clone();
                            break;
                    }
                }
            }

            return new TokenClaims(strings, numbers, flags, objects);
        }

        /// <summary>A whole-number claim, or null when the token does not carry one by that name.</summary>
        public long? Number(string name)
        {
            long value;
            return name != null && Numbers.TryGetValue(name, out value) ? value : (long?)null;
        }

        /// <summary>
        /// The whole-number entries of an object claim, such as "checks_used" by project; empty when
        /// there is no such object.
        /// </summary>
        public IReadOnlyDictionary<string, long> NumberMap(string name)
        {
            JsonElement map;
            if (name == null || !_objects.TryGetValue(name, out map))
                return NoNumbers;

            var numbers = new Dictionary<string, long>(StringComparer.Ordinal);
            foreach (var entry in map.EnumerateObject())
            {
                long value;
                if (entry.Value.ValueKind == JsonValueKind.Number && entry.Value.TryGetInt64(out value))
                    numbers[entry.Name] = value;
            }
            return numbers;
        }

        /// <summary>
        /// The true/false entries of an object claim, such as "features" by key; empty when there is
        /// no such object.
        /// </summary>
        public IReadOnlyDictionary<string, bool> FlagMap(string name)
        {
            JsonElement map;
            if (name == null || !_objects.TryGetValue(name, out map))
                return NoFlags;

            var flags = new Dictionary<string, bool>(StringComparer.Ordinal);
            foreach (var entry in map.EnumerateObject())
                if (entry.Value.ValueKind == JsonValueKind.True || entry.Value.ValueKind == JsonValueKind.False)
                    flags[entry.Name] = entry.Value.GetBoolean();
            return flags;
        }
    }
}
