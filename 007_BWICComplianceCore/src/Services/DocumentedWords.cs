/*
 * Reads the free text a document used for a material, construction or insulation into a value of
 * the caller's enum, but only when the value already chosen is one of the placeholders Other,
 * Unknown or Unstated. Scope turns that text into a compact comma-joined list of enum names,
 * Describe into a readable line that also keeps the document's own words, and IsRecognised says
 * whether any part of the text reads at all. All three split the text with Parts and match each
 * part with Read. Read compares Squash forms, meaning letters and digits upper-cased, against each
 * member's name and its LibraryRowProjector.Words text, then against the small spelling tables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    public static class DocumentedWords
    {
        /// <summary>
        /// Decides by the value's name alone, so any other member, or a number with no name,
        /// returns false and the detail text is ignored.
        /// </summary>
        public static bool NeedsTheDocumentsOwnWords<TEnum>(TEnum value) where TEnum : struct, Enum
        {
            return SaysNothing(value.ToString());
        }

        /// <summary>
        /// Result for "Other" with detail "Mild steel; foo" is "Steel,foo": parts that read become
        /// enum names and parts that do not stay as written.
        /// </summary>
        public static string Scope<TEnum>(TEnum value, string detail) where TEnum : struct, Enum
        {
            if (!NeedsTheDocumentsOwnWords(value) || string.IsNullOrWhiteSpace(detail))
            {
                return value.ToString() ?? string.Empty;
            }

            List<string> tokens = new List<string>();
            foreach (string part in Parts(detail))
            {
                TEnum? read = Read<TEnum>(part);
                tokens.Add(read.HasValue ? (read.Value.ToString() ?? part) : part);
            }

            // No tokens means the detail held only separators, such as ",;/", so the placeholder's
            // own name is returned.
            return tokens.Count == 0 ? (value.ToString() ?? string.Empty)
                : string.Join(",", tokens);
        }

        // Spells a status or an intervention out in words, for a line a person reads. When the
        // section filed it under its own word — "Rockwool" where QA records Mineral wool — the
        // line keeps that word and adds where it was filed, so the dashboard says exactly what
        // the document said and does not pretend the register was the document's own word.
        public static string Describe<TEnum>(TEnum value, string detail) where TEnum : struct, Enum
        {
            // A real value, or an empty detail, needs no document words and reads exactly as the
            // register words it.
            if (!NeedsTheDocumentsOwnWords(value) || string.IsNullOrWhiteSpace(detail))
            {
                return LibraryRowProjector.Words(value);
            }

            List<string> tokens = new List<string>();
            foreach (string part in Parts(detail))
            {
                TEnum? read = Read<TEnum>(part);
                tokens.Add(read.HasValue ? LibraryRowProjector.Words(read.Value) : part);
            }

            // Joined with ", " for reading, unlike the bare "," that Scope uses.
            string from = tokens.Count == 0 ? LibraryRowProjector.Words(value) : string.Join(", ", tokens);
            // Both sides are squashed, so "rockwool" and "Rockwool" count as the same text; when
            // the words already match the detail, repeating it in quotes would add nothing.
            return string.Equals(Squash(from), Squash(detail), StringComparison.Ordinal)
                ? from + " (the document's own words)"
                : from + " (the document's own words: \"" + detail.Trim() + "\")";
        }

        /// <summary>
        /// Null or blank text is never recognised. Otherwise the first part that reads is enough,
        /// so "foo, Rockwool" returns true.
        /// </summary>
        public static bool IsRecognised<TEnum>(string detail) where TEnum : struct, Enum
        {
            if (string.IsNullOrWhiteSpace(detail))
            {
                return false;
            }

            foreach (string raw in Parts(detail))
            {
                TEnum? read = Read<TEnum>(raw);
                if (read.HasValue)
                {
                    return true;
                }
            }

            return false;
        }

        private static TEnum? Read<TEnum>(string word) where TEnum : struct, Enum
        {
            // A part of only punctuation squashes to empty, and empty would compare equal to
            // nothing useful, so it reads as nothing.
            string token = Squash(word);
            if (token.Length == 0)
            {
                return null;
            }

            // GetValues lists members in numeric order and the first match wins, so a member
            // matches before any spelling table is consulted.
            foreach (TEnum choice in (TEnum[])Enum.GetValues(typeof(TEnum)))
            {
                // Neither "Other" nor "Unknown" nor "Unstated" may read a real material out of the
                // document, or a footprint a person never recorded becomes one that looks recorded.
                string name = choice.ToString() ?? string.Empty;
                if (SaysNothing(name))
                {
                    continue;
                }

                // Matches either the member's name or its displayed words, so "Cast iron" and
                // "CastIron" both squash to "CASTIRON".
                if (string.Equals(Squash(name), token, StringComparison.Ordinal)
                    || string.Equals(Squash(LibraryRowProjector.Words(choice)), token, StringComparison.Ordinal))
                {
                    return choice;
                }
            }

            // Tried only after no member matched, so a table entry never overrides a member of the
            // same squashed spelling.
            return Spelled<TEnum>(token);
        }

        private static TEnum? Spelled<TEnum>(string squashed) where TEnum : struct, Enum
        {
            // Each table belongs to one enum type. The boxing cast through object is what lets the
            // generic method return the concrete value, and any other enum type gets null here.
            if (typeof(TEnum) == typeof(ServiceMaterial) && MaterialSpellings.TryGetValue(squashed, out var material))
            {
                return (TEnum)(object)material;
            }

            if (typeof(TEnum) == typeof(HostMaterialFamily) && ConstructionSpellings.TryGetValue(squashed, out var host))
            {
                return (TEnum)(object)host;
            }

            if (typeof(TEnum) == typeof(InsulationKind) && InsulationSpellings.TryGetValue(squashed, out var wrap))
            {
                return (TEnum)(object)wrap;
            }

            return null;
        }

        private static bool SaysNothing(string name)
        {
            // Ordinal and case-sensitive, matching how enum names are spelled; "None" is not a
            // placeholder and stays a real answer.
            return string.Equals(name, "Other", StringComparison.Ordinal)
                || string.Equals(name, "Unknown", StringComparison.Ordinal)
                || string.Equals(name, "Unstated", StringComparison.Ordinal);
        }

        private static IEnumerable<string> Parts(string detail)
        {
            // A slash also splits, so "Steel / PVC-U" yields "Steel" and "PVC-U", each read
            // separately.
            string[] pieces = detail.Split(new[] { ',', ';', '/', '\r', '\n' });
            for (int i = 0; i < pieces.Length; i++)
            {
                string trimmed = pieces[i].Trim();
                // Empty pieces from doubled separators such as ",," or "\r\n" are dropped here,
                // not passed on.
                if (trimmed.Length > 0)
                {
                    yield return trimmed;
                }
            }
        }

        private static string Squash(string value)
        {
            StringBuilder compact = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // Spaces, hyphens and dots are dropped, so "PVC-U" becomes "PVCU" and "Mild steel"
                // becomes "MILDSTEEL".
                if (char.IsLetterOrDigit(c))
                {
                    // Invariant upper case, so the result does not change with the machine's
                    // culture.
                    compact.Append(char.ToUpper(c, CultureInfo.InvariantCulture));
                }
            }

            return compact.ToString();
        }

        // Spellings documents use that do not name a register entry outright. Kept small and
        // exact: "Mild steel" is the document's own word for carbon steel, "Inox" for stainless,
        // and nothing else is inferred.
        private static readonly Dictionary<string, ServiceMaterial> MaterialSpellings =
            new Dictionary<string, ServiceMaterial>(StringComparer.Ordinal)
            {
                ["MILDSTEEL"] = ServiceMaterial.Steel,
                ["CARBONSTEEL"] = ServiceMaterial.Steel,
                ["BLACKSTEEL"] = ServiceMaterial.Steel,
                ["GALVANISED"] = ServiceMaterial.GalvanisedSteel,
                ["GALVANIZED"] = ServiceMaterial.GalvanisedSteel,
                ["GALVANIZEDSTEEL"] = ServiceMaterial.GalvanisedSteel,
                ["GALVANISEDMILDSTEEL"] = ServiceMaterial.GalvanisedSteel,
                ["INOX"] = ServiceMaterial.StainlessSteel,
                ["STAINLESS"] = ServiceMaterial.StainlessSteel,
                ["ALUMINUM"] = ServiceMaterial.Aluminium,
                ["PVCU"] = ServiceMaterial.UPvc,
                ["POLYETHYLENE"] = ServiceMaterial.Pe,
                ["MDPE"] = ServiceMaterial.Pe,
                ["PEHD"] = ServiceMaterial.Pe,
                ["CROSSLINKEDPOLYETHYLENE"] = ServiceMaterial.Pex,
                ["POLYPROPYLENE"] = ServiceMaterial.Pp,
                ["CASTIRON"] = ServiceMaterial.CastIron
            };

        /// <summary>
        /// Keys are squashed forms, so "Concrete slab" and "concrete-slab" both find
        /// "CONCRETESLAB".
        /// </summary>
        private static readonly Dictionary<string, HostMaterialFamily> ConstructionSpellings =
            new Dictionary<string, HostMaterialFamily>(StringComparer.Ordinal)
            {
                ["BLOCKWORK"] = HostMaterialFamily.Masonry,
                ["BRICKWORK"] = HostMaterialFamily.Masonry,
                ["BRICK"] = HostMaterialFamily.Masonry,
                ["CONCRETESLAB"] = HostMaterialFamily.Concrete,
                ["AAC"] = HostMaterialFamily.AeratedConcrete,
                ["AIRCRETE"] = HostMaterialFamily.AeratedConcrete,
                ["AUTOCLAVEDAERATEDCONCRETE"] = HostMaterialFamily.AeratedConcrete,
                ["TIMBERSTUD"] = HostMaterialFamily.TimberFrame
            };

        /// <summary>
        /// "UNINSULATED" and "BARE" map to None, which is a real answer, not a placeholder, so a
        /// document saying a pipe is bare counts as recorded.
        /// </summary>
        private static readonly Dictionary<string, InsulationKind> InsulationSpellings =
            new Dictionary<string, InsulationKind>(StringComparer.Ordinal)
            {
                ["ROCKWOOL"] = InsulationKind.MineralWool,
                ["STONEWOOL"] = InsulationKind.MineralWool,
                ["GLASSWOOL"] = InsulationKind.MineralWool,
                ["MINERALFIBRE"] = InsulationKind.MineralWool,
                ["MINERALFIBER"] = InsulationKind.MineralWool,
                ["POLYISOCYANURATE"] = InsulationKind.Pir,
                ["POLYURETHANE"] = InsulationKind.Pur,
                ["NITRILERUBBER"] = InsulationKind.Elastomeric,
                ["ELASTOMERICFOAM"] = InsulationKind.Elastomeric,
                ["CLOSEDCELLELASTOMERIC"] = InsulationKind.Elastomeric,
                ["UNINSULATED"] = InsulationKind.None,
                ["BARE"] = InsulationKind.None
            };
    }
}
