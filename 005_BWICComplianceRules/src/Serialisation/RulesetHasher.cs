using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using BWICCompliance.Core.Model.Rules;

namespace BWICCompliance.Rules.Serialisation
{
    /// <summary>
    /// Computes the tamper-evidence fingerprint of a <see cref="Ruleset"/>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>What this is for.</b> An approval can carry the hash of the standard it was reviewed
    /// against, so that afterwards it can be said exactly which standard was being enforced,
    /// and a quiet edit — a criterion changed, a tolerance widened, a condition dropped —
    /// changes the answer.
    /// </para>
    /// <para>
    /// <b>The shape of the fingerprint, and why it is not "the file".</b> Hashing the raw file
    /// would make a re-save count as a change to the standard: a field written in a different
    /// order, a comment added, indentation moved. The canonical form below is an explicit
    /// enumeration of the ruleset's identity, settings, required data and criteria, in a fixed
    /// order. A new piece of ruleset data that influences evaluation has to be added here to
    /// keep the fingerprint honest.
    /// </para>
    /// <para>
    /// <b>Invariant culture throughout, and a double written for what it is.</b> The tolerance
    /// is a <c>double</c> and is formatted with <see cref="CultureInfo.InvariantCulture"/>
    /// and the round-trip <c>"R"</c> format — a host whose default separator is <c>,</c> would
    /// otherwise hash one standard as two.
    /// </para>
    /// </remarks>
    public static class RulesetHasher
    {
        /// <summary>SHA-256 of the canonical form of <paramref name="ruleset"/>, lower-case hex.</summary>
        public static string Compute(Ruleset ruleset) => Sha256(Canonicalise(ruleset));

        /// <summary>
        /// The exact text that is hashed, exposed so a reviewer can read it: a hash a
        /// human cannot compare character for character is only a number on a certificate.
        /// </summary>
        /// <remarks>
        /// The parts are read out of the <see cref="Ruleset"/> object — which is what the engine
        /// decides with — not out of the bytes of the file behind it. Indentation, key order,
        /// comments and a criterion's label are left out; the identity, the settings, the
        /// required data and each criterion's comparison are in.
        /// </remarks>
        public static string Canonicalise(Ruleset ruleset)
        {
            if (ruleset == null) { throw new ArgumentNullException(nameof(ruleset)); }

            // \u001F and \u001E, the two ASCII separators that exist for exactly this job. With
            // the escaping in Field they keep an empty string and a string that happens to
            // contain a separator distinguishable.
            var text = new StringBuilder(1024);

            // Id and version come first, so two rulesets that differ only in identity still hash
            // differently.
            Field(text, "id", ruleset.RulesetId);
            Field(text, "version", ruleset.Version);
            // A missing extends is written as empty text, and a missing parent version as "id@".
            // The two stay distinct.
            Field(text, "extends", ruleset.ExtendsId == null ? string.Empty : ruleset.ExtendsId + "@" + ruleset.ExtendsVersion);

            var settings = ruleset.Settings;
            Field(text, "tolerance", Number(settings.LengthToleranceMillimetres));
            Field(text, "minConfidence", settings.MinimumConfidenceForAutomaticMatch.ToString());
            // These are hashed as their ToString text, so a change to that text changes every
            // fingerprint.
            Field(text, "unbounded", settings.UnboundedDirectionPolicy.ToString());
            Field(text, "multiService", settings.MultiServiceOpeningPolicy.ToString());
            Field(text, "geometry", settings.UnprovenGeometryPolicy.ToString());

            // RequiredData in sorted order, where the criteria keep their declared order.
            // A set has no inherent order, and hashing the file's arrangement of it would be
            // hashing the file rather than the standard.
            var required = new System.Collections.Generic.List<string>(ruleset.RequiredData.Count);
            foreach (var datum in ruleset.RequiredData)
            {
                var condition = datum.AppliesWhen;
                // For example, field "W" with OnMissing Skip and condition "P" = "V" becomes
                // "W=Skip@P=V". Without a condition it is just "W=Skip".
                required.Add(datum.Field + "="
                             + datum.OnMissing.ToString()
                             + (condition == null ? string.Empty : "@" + condition.ModelPath + "=" + condition.ExpectedValue));
            }

            // The sort is ordinal, so the host culture cannot reorder the entries.
            required.Sort(StringComparer.Ordinal);
            foreach (var line in required)
            {
                Field(text, "required", line);
            }

            // Every criterion in the order it is declared — because the order is part of the
            // standard: the report lists the rows in it. A criterion's parts are joined with a pipe.
            foreach (var criterion in ruleset.Criteria)
            {
                // A null Unit and an empty Unit give the same text here, so they hash alike.
                Field(text, "criterion", string.Join("|",
                    criterion.Id,
                    criterion.ModelPath,
                    criterion.SystemPath,
                    criterion.Operator.ToString(),
                    criterion.OnMissing.ToString(),
                    criterion.Unit ?? string.Empty,
                    criterion.ReasonCode,
                    criterion.AppliesWhen == null ? string.Empty : criterion.AppliesWhen.ModelPath + "=" + criterion.AppliesWhen.ExpectedValue));
            }

            return text.ToString();
        }

        private static void Field(StringBuilder text, string name, string value)
        {
            // Escape first, then separate, so a value containing "\u001e" cannot masquerade as
            // the end of its own field.
            text.Append(name).Append('\u001F')
                .Append((value ?? string.Empty)
                    .Replace("\\", "\\\\")
                    .Replace("\u001F", "\\u001f")
                    .Replace("\u001E", "\\u001e")
                    .Replace("\n", "\\n"))
                .Append('\u001E');
        }

        /// <summary>
        /// "R" keeps every digit needed to read the value back. 1.5 is always written "1.5" here,
        /// never "1,5".
        /// </summary>
        private static string Number(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        private static string Sha256(string content)
        {
            using (var hasher = SHA256.Create())
            {
                // UTF-8 fixes the bytes for any host. The 32-byte digest becomes 64 lower-case hex
                // characters.
                var bytes = hasher.ComputeHash(Encoding.UTF8.GetBytes(content));
                var text = new StringBuilder(bytes.Length * 2);
                foreach (var b in bytes)
                {
                    text.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                }

                return text.ToString();
            }
        }
    }
}
