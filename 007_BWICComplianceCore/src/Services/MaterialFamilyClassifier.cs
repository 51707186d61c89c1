using System;
using System.Collections.Generic;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Turns a host's own record of a wall or floor — its layer stack and its type name — into
    /// the <see cref="HostMaterialFamily"/> the resolution works in, and says what was read.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Every seat that needs to know what a host is made of asks here, so that they all agree.
    /// </para>
    /// <para>
    /// The classifier reads <i>the host</i> — its layers and its type name — which is part of
    /// the model and is there on every surface, rather than anything only one host application
    /// can provide.
    /// </para>
    /// </remarks>
    public static class MaterialFamilyClassifier
    {
        /// <summary>Everything the classifier reads, joined so keyword matching can span a layer and the name.</summary>
        private const string Separator = " \n ";

        /// <summary>
        /// Classifies a host from its layers and type name.
        /// </summary>
        /// <param name="layers">The compound structure, outermost first. Empty when the host has none.</param>
        /// <param name="typeName">The host type's name. May be empty.</param>
        /// <param name="projectRules">Project-authored corrections to the generic keyword classifier.</param>
        /// <param name="kind">The host's known kind, when the model gives one.</param>
        /// <returns>
        /// The family and its provenance.  An unusable host comes back
        /// <see cref="HostMaterialFamily.Unknown"/> with an unknown provenance.
        /// </returns>
        public static (HostMaterialFamily Family, ValueProvenance Provenance) Classify(
            IReadOnlyList<MaterialLayer> layers,
            string typeName = null,
            IReadOnlyList<HostConstructionRule> projectRules = null,
            HostKind kind = HostKind.Unknown)
        {
            // The model is read first and project rules applied second. A rule is then checked
            // against what the model established. The evidence string joins every layer name and
            // the type name, so a rule keyword can match in either.
            var read = ClassifyFromModel(layers, typeName);

            return ApplyProjectRules(read.Family, read.Provenance, projectRules, kind, Evidence(layers, typeName));
        }

        /// <summary>
        /// Applies project rules without weakening the generic classifier.
        /// </summary>
        private static (HostMaterialFamily Family, ValueProvenance Provenance) ApplyProjectRules(
            HostMaterialFamily read, ValueProvenance provenance,
            IReadOnlyList<HostConstructionRule> rules, HostKind kind, string evidence)
        {
            // With no rules, the model's own reading and provenance pass through untouched.
            if (rules == null || rules.Count == 0)
            {
                return (read, provenance);
            }

            foreach (var rule in rules)
            {
                // Rules are tried in list order and the first that passes every test decides.
                // Reordering a project's rules can change the result.
                if (!rule.Matches(kind, evidence))
                {
                    continue;
                }

                // A rule may narrow reality; it may not invent it. A rule whose construction does not
                // cover what the model already established is skipped.
                if (read != HostMaterialFamily.Unknown
                    && ConstructionTaxonomy.Covers(rule.Construction, read) != Trilean.True)
                {
                    // For example, a rule saying blockwork on a host read as timber frame is
                    // skipped, and later rules still get their turn. Anything short of a definite
                    // True from the taxonomy counts as not covering.
                    continue;
                }

                // An exact match returns the model's provenance, not the rule's, because the rule
                // added nothing.
                if (rule.Construction == read)
                    return (read, provenance); // already as specific as the rule; attribution unchanged

                // Attribute to the *rule* — it is what produced this result.
                var ruleWords = LibraryRowProjector.Words(rule.Construction).ToLowerInvariant();
                // The note says whether the rule filled a blank (the model read Unknown) or
                // narrowed a family the model had already read.
                var note = "This project records '" + rule.Contains + "' as " + ruleWords
                    + (read == HostMaterialFamily.Unknown
                        ? ". The model's own words established nothing."
                        : ". The model's own words established " + LibraryRowProjector.Words(read).ToLowerInvariant()
                          + ", which this narrows.");
                // A blank rule Id falls back to the rule's Contains text so the attribution is
                // never empty. Rule-made readings are always Medium confidence.
                return (rule.Construction, ValueProvenance.FromProjectSetting(
                    "host construction rule '" + (string.IsNullOrWhiteSpace(rule.Id) ? rule.Contains : rule.Id) + "'",
                    note, ParseConfidence.Medium));
            }
            // No rule both matched and covered the reading, so the model's reading stands.
            return (read, provenance);
        }

        // --- classification from the model's own words ---

        /// <summary>
        /// Reads a host from its layer stack and type name alone.
        /// </summary>
        private static (HostMaterialFamily Family, ValueProvenance Provenance) ClassifyFromModel(
            IReadOnlyList<MaterialLayer> layers, string typeName)
        {
            // 1. The compound structure — the composition of the host, so it is the better read.
            if (layers != null && layers.Count > 0)
            {
                // When the layers name no usable material, classification falls through to the
                // type name below.
                var (family, how) = ClassifyLayers(layers);
                if (family != HostMaterialFamily.Unknown)
                {
                    // Then refine, because the generic reading stops at a family: the composition
                    // established the family, and the layer and type names may settle which one.
                    var refined = Refine(family, Evidence(layers, typeName));
                    // Refine only ever returns the family itself or something the taxonomy says it
                    // covers. A changed value is therefore always a narrowing, and the note names
                    // both.
                    if (refined != family)
                        return (refined, ValueProvenance.FromGeometry("compound structure",
                            how + " Read as " + LibraryRowProjector.Words(refined).ToLowerInvariant()
                            + ", which is a kind of " + LibraryRowProjector.Words(family).ToLowerInvariant() + "."));

                    return (family, ValueProvenance.FromGeometry("compound structure", how));
                }
            }

            // 2. The type name — a deliberate in-model annotation, and better than nothing.
            if (!string.IsNullOrWhiteSpace(typeName))
            {
                // Here the type name alone is the evidence, unlike the layer path, which also
                // searches the type name.
                var viaName = Refine(ClassifyText(typeName), typeName);
                if (viaName != HostMaterialFamily.Unknown)
                {
                    return (viaName, ValueProvenance.FromNaming(
                        "type name",
                        "Read from the type name '" + typeName
                        + "' because the compound structure gave no usable material. Worth confirming."));
                }
            }

            // Neither source gave a family. Project rules may still supply one.
            return (HostMaterialFamily.Unknown, ValueProvenance.Unknown);
        }

        /// <summary>
        /// Reads the compound structure as a whole.
        /// </summary>
        /// <remarks>
        /// One rigid construction decides the family; more than one is composite. Linings and
        /// frames decide it only when no rigid construction is present.
        /// </remarks>
        private static (HostMaterialFamily Family, string How) ClassifyLayers(IReadOnlyList<MaterialLayer> layers)
        {
            // A set, so ten brick layers count as one rigid construction, not ten.
            var rigid = new HashSet<HostMaterialFamily>();
            var boardLined = false;
            var framed = false;
            var metalFrame = false;
            string thickest = null;
            var thickestMillimetres = 0.0;

            foreach (var layer in layers)
            {
                // A null or blank material name is skipped entirely. It can neither set the
                // thickest layer nor set any flag.
                var name = (layer.MaterialName ?? string.Empty).ToUpperInvariant();
                if (name.Length == 0)
                {
                    continue;
                }

                // Strictly greater, so on a tie the earlier (outer) layer is kept. A layer of zero
                // or negative thickness never becomes the thickest. The name keeps its original
                // casing for the note.
                if (layer.Thickness.Millimetres > thickestMillimetres)
                {
                    thickestMillimetres = layer.Thickness.Millimetres;
                    thickest = layer.MaterialName;
                }

                // Each layer counts once, under the first group its name matches.
                if (ContainsAny(name, PlasterboardKeywords)) { boardLined = true; continue; }
                // Test order decides which group a layer joins. A "STEEL STUD" layer matches the
                // stud keywords before the steel ones, so it marks a metal frame rather than
                // adding SteelFrame.
                if (ContainsAny(name, TimberKeywords)) { framed = true; continue; }
                if (ContainsAny(name, MetalStudKeywords)) { metalFrame = true; continue; }
                // Aerated is tested before masonry and concrete, so "AERATED CONCRETE BLOCK" adds
                // only AeratedConcrete.
                if (ContainsAny(name, AeratedKeywords)) { rigid.Add(HostMaterialFamily.AeratedConcrete); continue; }
                if (ContainsAny(name, MasonryKeywords)) { rigid.Add(HostMaterialFamily.Masonry); continue; }
                if (ContainsAny(name, ConcreteKeywords)) { rigid.Add(HostMaterialFamily.Concrete); continue; }
                if (ContainsAny(name, SteelKeywords)) { rigid.Add(HostMaterialFamily.SteelFrame); continue; }
            }

            // Only the rigid constructions decide the family; more than one cannot be named as one.
            var rigidRead = new List<HostMaterialFamily>();
            // Only families the taxonomy counts as rigid take part. Anything else added above is
            // still held in rigid for the steel fallback further down.
            foreach (var f in rigid)
            {
                if (ConstructionTaxonomy.IsRigid(f)) rigidRead.Add(f);
            }
            if (rigidRead.Count == 1)
            {
                var lining = boardLined ? ", with a board lining" : string.Empty;
                var how = thickest == null
                    ? "Read from the layer materials" + lining + "."
                    : "Read from the layer materials" + lining + "; the thickest layer is '" + thickest + "'.";
                return (rigidRead[0], how);
            }
            if (rigidRead.Count > 1)
            {
                return (HostMaterialFamily.Composite,
                    "More than one rigid construction is present, so no single family describes it.");
            }

            // Linings and frames decide only when no rigid construction was found. A rigid layer
            // outranks them.
            if (boardLined)
            {
                if (framed)
                    return (HostMaterialFamily.TimberFrame, "Plasterboard on timber framing.");

                return (HostMaterialFamily.FlexiblePlasterboardStud,
                    metalFrame
                        ? "Plasterboard on metal studs — a flexible wall."
                        : "Plasterboard lining with no rigid substrate identified — read as a flexible wall.");
            }

            if (framed)
                return (HostMaterialFamily.TimberFrame, "Timber construction.");

            // Reached only when steel was read but the taxonomy did not count it as rigid, and no
            // lining or frame was found.
            if (rigid.Contains(HostMaterialFamily.SteelFrame))
                return (HostMaterialFamily.SteelFrame, "Steel construction with no lining identified.");

            // An empty note is paired with Unknown. The caller uses the note only when the family
            // is known.
            return (HostMaterialFamily.Unknown, string.Empty);
        }

        /// <summary>
        /// Classifies a name that is not a full composition — a type name or a library label.
        /// </summary>
        /// <remarks>
        /// Order matters: boards are tested before blocks and concrete, so a board named with a
        /// masonry word is still read as a board.
        /// </remarks>
        private static HostMaterialFamily ClassifyText(string text)
        {
            // Upper-casing once here matches the upper-case keyword lists. Every test below is
            // ordinal.
            var upper = text.ToUpperInvariant();

            // A calcium silicate board is a lining, so it is tested before the masonry keywords below.
            if (upper.IndexOf("CALCIUM SILICATE BOARD", System.StringComparison.Ordinal) >= 0
                || upper.IndexOf("CALCIUM-SILICATE BOARD", System.StringComparison.Ordinal) >= 0)
            {
                return HostMaterialFamily.CalciumSilicateBoard;
            }

            // Boards are tested before blocks and concrete, so a board's name that also contains a
            // masonry word is still read as a board.
            if (ContainsAny(upper, PlasterboardKeywords))
            {
                // With a timber word beside it, the lining is carried by a frame, and the frame wins.
                if (!ContainsAny(upper, TimberKeywords))
                    return HostMaterialFamily.FlexiblePlasterboardStud;

                return HostMaterialFamily.TimberFrame;
            }

            // The same priority as the layer scan: aerated, then masonry, then concrete. Timber is
            // read alone only when no board word is present.
            if (ContainsAny(upper, AeratedKeywords)) return HostMaterialFamily.AeratedConcrete;
            if (ContainsAny(upper, MasonryKeywords)) return HostMaterialFamily.Masonry;
            if (ContainsAny(upper, ConcreteKeywords)) return HostMaterialFamily.Concrete;
            if (ContainsAny(upper, TimberKeywords)) return HostMaterialFamily.TimberFrame;

            return HostMaterialFamily.Unknown;
        }

        /// <summary>
        /// Narrows a broad construction to the particular one when the evidence names it.
        /// </summary>
        /// <remarks>
        /// Matching is ordered, and deliberately skips a candidate the evidence negates — see
        /// the MEDIUM DENSE handling.
        /// </remarks>
        private static HostMaterialFamily Refine(HostMaterialFamily broad, string evidence)
        {
            // Nothing to narrow from Unknown, and no evidence leaves the broad family as it is.
            if (broad == HostMaterialFamily.Unknown || string.IsNullOrWhiteSpace(evidence)) return broad;

            var upper = evidence.ToUpperInvariant();
            // Walks the table in order and returns the first phrase that is present, not negated,
            // and covered by the broad family. Table order is therefore the priority.
            foreach (var (phrase, candidate, notPhrase) in Refinements)
            {
                // evidence is upper-cased above and the phrases are upper case, so this ordinal
                // test ignores the case of the model's text.
                if (upper.IndexOf(phrase, System.StringComparison.Ordinal) < 0)
                    continue;

                // A candidate the evidence negates is skipped, and the later phrases refine instead.
                if (notPhrase != null && upper.IndexOf(notPhrase, System.StringComparison.Ordinal) >= 0)
                    continue;

                // Only ever a refinement — never a step to unrelated ground.
                if (ConstructionTaxonomy.Covers(candidate, broad) == Trilean.True)
                    return candidate;
            }
            return broad;
        }

        /// <summary>Everything the name might be spoken in, joined for one pass of the keyword scan.</summary>
        private static string Evidence(IReadOnlyList<MaterialLayer> layers, string typeName)
        {
            // Each part is followed by the separator, so a keyword is never formed across the end
            // of one layer name and the start of the next.
            var builder = new System.Text.StringBuilder();
            if (layers != null)
            {
                foreach (var layer in layers) builder.Append(layer.MaterialName).Append(Separator);
            }

            // A null type name appends nothing, leaving only the layer names and separators.
            return builder.Append(typeName).Append(Separator).ToString();
        }

        private static bool ContainsAny(string text, string[] keywords)
        {
            // The padding lets a keyword with a trailing space, such as "RC " or "CW ", match a
            // word at the very end of the text. Matching is by substring, so a keyword also
            // matches inside longer words.
            var padded = " " + text + " ";
            foreach (var keyword in keywords)
            {
                if (padded.IndexOf(keyword, System.StringComparison.Ordinal) >= 0) return true;
            }

            return false;
        }

        // Keyword lists, most specific first within each family.

        private static readonly string[] AeratedKeywords =
            { "AERATED", "AIRCRETE", "AAC", "AUTOCLAVED", "THERMALITE", "CELCON", "YTONG", "HEBEL" };

        private static readonly string[] MasonryKeywords =
            { "BRICK", "BLOCKWORK", "BLOCK", "MASONRY", "STONE", "CLAY", "MUR", "MATTONE" };

        private static readonly string[] ConcreteKeywords =
            { "CONCRETE", "CALCESTRUZZO", "RC ", "REINFORCED", "PRECAST", "SCREED" };

        private static readonly string[] PlasterboardKeywords =
        {
            "PLASTERBOARD", "GYPSUM", "GYPROC", "DRYWALL", "WALLBOARD", "CARTONGESSO",
            "FERMACELL", "GLASROC", "PLADUR"
        };

        // "STUD" and "TRACK" stand alone because they name a frame: a board lining on studs with
        // no timber word is read as a metal-stud partition.
        private static readonly string[] MetalStudKeywords =
            { "METAL STUD", "STEEL STUD", "METAL FRAME", "STUD", "C-STUD", "CW ", "TRACK", "METAL FURRING" };

        private static readonly string[] TimberKeywords =
            { "TIMBER", "WOOD", "SOFTWOOD", "HARDWOOD", "CLT", "PLYWOOD", "OSB", "LEGNO" };

        private static readonly string[] SteelKeywords =
            { "STEEL", "ACCIAIO", "METAL DECK", "SFS" };

        /// <summary>
        /// Order is significant. For "MEDIUM DENSE CONCRETE BLOCK", both dense entries are skipped
        /// by their negation and "CONCRETE BLOCK" then refines to Blockwork, provided the broad
        /// family covers it.
        /// </summary>
        private static readonly (string Phrase, HostMaterialFamily Candidate, string NotPhrase)[] Refinements =
        {
            // Boards and specific blocks first, because their names contain the broader phrases below.
            ("CALCIUM SILICATE BOARD", HostMaterialFamily.CalciumSilicateBoard, null),
            ("CALCIUM SILICATE", HostMaterialFamily.CalciumSilicateBlockwork, null),
            ("GYPSUM BLOCK", HostMaterialFamily.GypsumBlockwork, null),

            ("HOLLOW BLOCK", HostMaterialFamily.HollowBlockwork, null),
            ("HOLLOW CONCRETE BLOCK", HostMaterialFamily.HollowBlockwork, null),
            ("HOLLOW BRICK", HostMaterialFamily.HollowClayBrickwork, null),
            ("PERFORATED BRICK", HostMaterialFamily.HollowClayBrickwork, null),

            ("AUTOCLAVED AERATED", HostMaterialFamily.AutoclavedAeratedConcreteBlockwork, null),
            ("AIRCRETE", HostMaterialFamily.AutoclavedAeratedConcreteBlockwork, null),
            ("AAC BLOCK", HostMaterialFamily.AutoclavedAeratedConcreteBlockwork, null),
            ("AERATED BLOCK", HostMaterialFamily.AutoclavedAeratedConcreteBlockwork, null),
            ("LIGHTWEIGHT CONCRETE BLOCK", HostMaterialFamily.LightweightConcreteBlockwork, null),
            ("LIGHTWEIGHT BLOCK", HostMaterialFamily.LightweightConcreteBlockwork, null),
            ("LIGHT WEIGHT BLOCK", HostMaterialFamily.LightweightConcreteBlockwork, null),
            ("LIGHTWEIGHT CONCRETE MASONRY", HostMaterialFamily.LightweightConcreteBlockwork, null),
            ("DENSE CONCRETE BLOCK", HostMaterialFamily.DenseConcreteBlockwork, "MEDIUM DENSE"),
            ("DENSE BLOCK", HostMaterialFamily.DenseConcreteBlockwork, "MEDIUM DENSE"),

            // The general masonry phrases after the specific ones.
            ("BRICK", HostMaterialFamily.ClayBrickwork, null),
            ("BLOCKWORK", HostMaterialFamily.Blockwork, null),
            ("BLOCK WORK", HostMaterialFamily.Blockwork, null),
            ("CONCRETE BLOCK", HostMaterialFamily.Blockwork, null),

            ("HOLLOWCORE", HostMaterialFamily.HollowcorePrecastConcrete, null),
            ("HOLLOW CORE", HostMaterialFamily.HollowcorePrecastConcrete, null),
            // Post-tensioned and prestressed before PRECAST and REINFORCED, which are the broader phrases.
            ("POST-TENSIONED", HostMaterialFamily.PostTensionedConcrete, null),
            ("POST TENSIONED", HostMaterialFamily.PostTensionedConcrete, null),
            ("PRESTRESSED", HostMaterialFamily.PrestressedConcrete, null),
            ("PRE-STRESSED", HostMaterialFamily.PrestressedConcrete, null),
            ("PRECAST", HostMaterialFamily.PrecastConcrete, null),
            ("BEAM AND BLOCK", HostMaterialFamily.ConcreteBeamAndBlock, null),
            ("BEAM & BLOCK", HostMaterialFamily.ConcreteBeamAndBlock, null),
            ("REINFORCED", HostMaterialFamily.ReinforcedConcrete, null),
            ("DENSE CONCRETE", HostMaterialFamily.DenseConcrete, "MEDIUM DENSE"),
        };
    }
}
