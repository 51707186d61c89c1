namespace BWICCompliance.Core.Configuration {
    using BWICCompliance.Core.Model.Values;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The whole set of rules by which a service's material, shape, and general type are worked out,
    /// plus the list of material names to ignore.
    /// </summary>
    public sealed class ServiceClassificationSettings {
        /// <summary>
        /// The standard rule set, and the settings a project that never opened this screen ends up
        /// with.
        /// </summary>
        public static ServiceClassificationSettings CreateDefault() => new ServiceClassificationSettings {
            AllowCategoryToEstablishType = true,
            Rules = BuildDefaultRules(),
            InsulationRules = BuildDefaultInsulationRules()
        };

        /// <summary>Matched in order and stated here, because "BRASS" contains "SS" and a dictionary was the wrong tool.</summary>
        public List<ClassificationRule> Rules { get; set; } = new List<ClassificationRule>();

        /// <summary>Material names to remove from services before they are classified.</summary>
        public List<IgnoredMaterialName> MaterialNamesToIgnore { get; set; } = new List<IgnoredMaterialName>();

        /// <summary>
        /// Whether a service in the built-in Cable tray, Conduit, or Duct category may be
        /// established broadly from the category rather than only from a material or an attached
        /// family's name.
        /// </summary>
        public bool AllowCategoryToEstablishType { get; set; } = true;

        /// <summary>
        /// The insulation rules.
        /// </summary>
        public List<InsulationRule> InsulationRules { get; set; } = new List<InsulationRule>();

        /// <summary>
        /// Puts back any built-in rule this project does not have an entry for yet, and returns the
        /// ids that arrived. A project saved before a rule existed is not told about it otherwise:
        /// its settings file was written from the rules that were there then.
        /// </summary>
        public IReadOnlyList<string> AdoptMissingBuiltIns() {
            // Ids compare without regard to case, so a saved "MAT-PVC" counts as the built-in
            // "mat-pvc" and is not added twice. Blank ids and null entries are ignored rather than
            // counted.
            var known = new HashSet<string>(
                (Rules ?? new List<ClassificationRule>())
                    .Where(r => r != null && !string.IsNullOrWhiteSpace(r.Id))
                    .Select(r => r.Id),
                StringComparer.OrdinalIgnoreCase);

            var adopted = new List<string>();
            // A fresh default list is built each call, so added rules are new objects and never
            // shared with another settings instance.
            foreach (var rule in BuildDefaultRules()) {
                if (string.IsNullOrWhiteSpace(rule.Id) || known.Contains(rule.Id)) {
                    continue;
                }
                // Adopted rules go on the end, after the project's own, so a new built-in cannot
                // outrank an ordering the project already has. This throws if Rules was set to
                // null, although the known-id step tolerates it.
                Rules.Add(rule);
                // Added to the known set as well, so a built-in list that repeated an id would
                // still be adopted only once.
                known.Add(rule.Id);
                adopted.Add(rule.Id);
            }
            // Empty when the project already had every built-in id.
            return adopted;
        }

        /// <summary>
        /// What is wrong with these settings, human-stated.
        /// </summary>
        public IReadOnlyList<string> Validate() {
            var problems = new List<string>();
            var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Problems are collected rather than thrown, so one call reports every fault at once.
            foreach (var rule in Rules) {
                if (string.IsNullOrWhiteSpace(rule.Id)) {
                    problems.Add("A classification rule has no id, so nothing it produces can be traced.");
                    // A rule with no id is not checked further, since the other messages name the
                    // rule by its id.
                    continue;
                }
                // Duplicate ids are reported once for each repeat, matching without regard to case
                // as adoption does.
                if (!ids.Add(rule.Id)) {
                    problems.Add("The classification rule id '" + rule.Id + "' is used more than once.");
                }
                if (rule.IsEmpty) {
                    problems.Add("The rule '" + rule.Id + "' states nothing, so it can never contribute.");
                }
                // A rule with no conditions at all matches everything, which is exactly wrong for a tool
                // that must not guess: it would classify every service in the project the moment it ran.
                if (rule.Categories.Count == 0 && rule.AllOf.Count == 0 && rule.AnyOf.Count == 0) {
                    // Reported alongside the empty-rule message, since a rule may state an outcome
                    // yet still have no conditions.
                    problems.Add("The rule '" + rule.Id + "' has no conditions at all and would classify every service.");
                }
            }
            return problems;
        }

        #region The built-in rule set

        private static List<ClassificationRule> BuildDefaultRules() {
            var rules = new List<ClassificationRule>();

            // Material. CPVC must be tested before PVC and UPVC, and UPVC before PVC, because "U-PVC"
            // and "PVC-U" both contain "PVC". The ORDER IS WHAT RESOLVES IT.
            rules.Add(Material("mat-cpvc",      "CPVC",                   ServiceMaterial.CPvc,               "CPVC",                  ParseConfidence.High,   Word("CPVC"), Word("C-PVC"), Word("PVC-C")));
            // UPVC is second: "PVC-U" is whole-word "PVC" too, so if PVC came first this service
            // would read as plain PVC.
            rules.Add(Material("mat-upvc",      "UPVC",                   ServiceMaterial.UPvc,               "PVC-U",                 ParseConfidence.High,   Word("UPVC"), Word("U-PVC"), Word("PVC-U")));
            // Plain PVC is tested only after both grades, so it catches just the names that state
            // no grade.
            rules.Add(Material("mat-pvc",       "PVC",                    ServiceMaterial.Pvc,                "PVC",                   ParseConfidence.High,   Word("PVC")));
            // PE-X precedes PE, since "PE-X" contains the word "PE" once the hyphen splits it.
            rules.Add(Material("mat-pex",       "Cross-linked polyethylene", ServiceMaterial.Pex,             "PE-X",                  ParseConfidence.High,   Word("PEX"), Word("PE-X")));
            // Whole-word matching is what stops "PE" matching "PEDESTAL" or "GYPSUM"; a Contains
            // test here would classify nearly every name.
            rules.Add(Material("mat-pe",        "Polyethylene",           ServiceMaterial.Pe,                 "PE",                    ParseConfidence.High,   Word("PE"), Word("HDPE"), Word("MDPE"), Word("POLYETHYLENE"), Word("POLIETILENE")));
            rules.Add(Material("mat-pp",        "Polypropylene",          ServiceMaterial.Pp,                 "PP",                    ParseConfidence.High,   Word("PP"), Word("PP-R"), Word("POLYPROPYLENE")));
            rules.Add(Material("mat-abs",       "ABS",                    ServiceMaterial.Abs,                "ABS",                   ParseConfidence.High,   Word("ABS")));
            // Medium confidence because "COMPOSITE PIPE" and "MULTILAYER" name a build-up, not a
            // grade.
            rules.Add(Material("mat-multilayer","Multilayer composite",   ServiceMaterial.MultiLayerComposite,"multilayer composite",  ParseConfidence.Medium, Contains("MULTILAYER"), Contains("MULTI-LAYER"), Contains("COMPOSITE PIPE"), Word("PEX-AL-PEX"), Word("MLCP")));
            // "SS" alone is not a spelling, because "BRASS" contains it; only the graded forms
            // SS304 and SS316 count.
            rules.Add(Material("mat-stainless", "Stainless steel",        ServiceMaterial.StainlessSteel,     "stainless steel",       ParseConfidence.High,   Contains("STAINLESS"), Word("INOX"), Word("SS304"), Word("SS316")));
            // "GALVANI" as a prefix covers "GALVANISED", "GALVANIZED" and "GALVANIZZATO" in one
            // condition.
            rules.Add(Material("mat-galvanised","Galvanised steel",        ServiceMaterial.GalvanisedSteel,    "galvanised steel",      ParseConfidence.High,   Contains("GALVANI"), Word("GALV"), Contains("ZINCAT")));
            rules.Add(Material("mat-castiron",  "Cast iron",              ServiceMaterial.CastIron,           "cast iron",             ParseConfidence.High,   Contains("CAST IRON"), Word("SML"), Contains("GHISA"), Contains("DUCTILE IRON")));
            // Brass is tested before copper because a brass name may also mention copper.
            rules.Add(Material("mat-brass",     "Brass",                  ServiceMaterial.Brass,              "brass",                 ParseConfidence.High,   Contains("BRASS"), Contains("OTTONE"), Contains("MESSING"), Contains("LAITON"), Contains("LATON")));
            rules.Add(Material("mat-copper",    "Copper",                 ServiceMaterial.Copper,             "copper",                ParseConfidence.High,   Contains("COPPER"), Word("RAME"), Contains("KUPFER")));
            // Medium confidence and whole words because "LEAD" is also an ordinary English word,
            // as in lead time.
            rules.Add(Material("mat-lead",      "Lead",                   ServiceMaterial.Lead,               "lead",                  ParseConfidence.Medium, Word("LEAD"), Word("PIOMBO"), Word("BLEI"), Word("PLOMB")));
            // "ALUMIN" already covers "ALUMINI"; both stay so that removing one does not drop the
            // other spelling.
            rules.Add(Material("mat-aluminium", "Aluminium",              ServiceMaterial.Aluminium,          "aluminium",             ParseConfidence.High,   Contains("ALUMINI"), Contains("ALUMIN"), Contains("ALLUMINIO")));
            // STEEL must come after every rule above: "STAINLESS STEEL" and "GALVANISED STEEL" both
            // contain "STEEL", and this is the generic fallback, not a description of the service.
            rules.Add(Material("mat-steel",     "Steel",                  ServiceMaterial.Steel,              "steel",                 ParseConfidence.High,   Word("STEEL"), Word("ACCIAIO"), Word("MS"), Word("CARBON STEEL")));

            // Niche plastics and non-metallic materials.
            rules.Add(Material("mat-pvdf",          "PVDF",              ServiceMaterial.Pvdf,             "PVDF",               ParseConfidence.High, Word("PVDF"), Contains("POLYVINYLIDENE")));
            // PB is written only as "PB-1" or "PB1", since a bare "PB" is too short to trust even
            // as a whole word.
            rules.Add(Material("mat-polybutylene",  "Polybutylene",      ServiceMaterial.Polybutylene,     "PB",                 ParseConfidence.High, Contains("POLYBUTYLENE"), Word("PB-1"), Word("PB1")));
            // Fibre cement precedes the generic entries, so a name containing "CEMENT" elsewhere
            // is not needed to identify it.
            rules.Add(Material("mat-fibrecement",   "Fibre cement",      ServiceMaterial.FibreCement,      "fibre cement",       ParseConfidence.High, Contains("FIBRE CEMENT"), Contains("FIBER CEMENT"), Contains("FIBROCEMENT"), Contains("FIBROCEMENTO")));
            // "GRES" is a containment test and will also match longer words containing it, such as
            // "PROGRESS".
            rules.Add(Material("mat-vitrifiedclay", "Vitrified clay",    ServiceMaterial.VitrifiedClay,    "vitrified clay",     ParseConfidence.High, Contains("VITRIFIED CLAY"), Contains("GRES"), Contains("STEINZEUG")));
            // Medium because "GLASS" also appears in insulation names such as "GLASS WOOL".
            rules.Add(Material("mat-glass",         "Glass",             ServiceMaterial.Glass,            "glass",              ParseConfidence.Medium, Word("GLASS"), Word("BOROSILICATE")));
            // Last of the plastics on purpose: it names no grade, and a service whose material is
            // "Plastic - White" must not stop here when a grade is named anywhere else.
            rules.Add(Material("mat-plastic-generic", "Plastic, kind not stated", ServiceMaterial.GenericPlastic, "plastic", ParseConfidence.Low, Word("PLASTIC"), Word("PLASTICA"), Word("POLYMER")));

            // General type. Listed AFTER material.
            rules.Add(new ClassificationRule {
                Id = "type-busbar", Description = "Busbar or busway",
                ServiceType = ServiceType.Busbar, Confidence = ParseConfidence.Medium,
                AnyOf = new List<ClassificationCondition> {
                    Word("BUSBAR"), Word("BUSWAY"), Word("BUSDUCT"), Contains("BUS DUCT"), Contains("BLINDOSBARRA")
                }
            });
            // The exact damper phrases come before the qualified rule, so a plainly named fire
            // damper is settled without relying on the looser test.
            rules.Add(new ClassificationRule {
                Id = "type-damper", Description = "Fire or smoke damper",
                ServiceType = ServiceType.Damper, Confidence = ParseConfidence.Medium,
                AnyOf = new List<ClassificationCondition> {
                    Contains("FIRE DAMPER"), Contains("FIREDAMPER"), Contains("FIRE-DAMPER"),
                    Contains("SMOKE DAMPER"), Contains("SMOKEDAMPER"),
                    // Italy (serranda tagliafuoco), Germany (Brandschutzklappe), France (clapet
                    // coupe-feu) and Spain (compuerta cortafuegos).
                    Contains("SERRANDA TAGLIAFUOCO"), Contains("SERRANDA TAGLIAFUOCHI"),
                    Contains("BRANDSCHUTZKLAPPE"), Contains("ENTRAUCHUNGSKLAPPE"),
                    Contains("CLAPET COUPE-FEU"), Contains("VOLET COUPE-FEU"), Contains("COMPUERTA CORTAFUEGO")
                }
            });
            // The general case: a damper named with a fire or smoke word, however the name is
            // punctuated. A volume control or balancing damper is a damper too, and it is not a
            // fire one, so those names are EXCLUDED outright.
            rules.Add(new ClassificationRule {
                Id = "type-damper-qualified", Description = "Fire or smoke damper, however the name is punctuated",
                ServiceType = ServiceType.Damper, Confidence = ParseConfidence.Medium,
                AllOf = new List<ClassificationCondition> { Contains("DAMPER") },
                AnyOf = new List<ClassificationCondition> {
                    Contains("FIRE"), Contains("SMOKE"), Contains("TAGLIAFUOCO"), Contains("TAGLIAFUOCHI"),
                    Contains("FUMO"), Contains("BRANDSCHUTZ"),
                    Contains("ENTRAUCHUNG"), Contains("RAUCHSCHUTZ"),
                    Contains("COUPE-FEU"), Contains("DESENFUMAGE"), Contains("CORTAFUEGO")
                },
                // A volume control damper is tested for air volume, not fire endurance.
                NoneOf = new List<ClassificationCondition> {
                    Contains("VOLUME CONTROL"), Contains("VOLUME DAMPER"),
                    Word("VCD"), Contains("BALANCING"), Contains("REGULATING"),
                    Contains("SERRANDA DI TARATURA")
                }
            });
            // Trunking is a type rule, so it adds a general type alongside any material found
            // earlier rather than in place of it.
            rules.Add(new ClassificationRule {
                Id = "type-trunking", Description = "Trunking",
                ServiceType = ServiceType.Trunking, Confidence = ParseConfidence.Medium,
                AnyOf = new List<ClassificationCondition> { Word("TRUNKING"), Contains("CABLE TRUNKING"), Contains("CANALINA") }
            });

            // The fitting name is how a modeller knows which member of the family they just placed.
            rules.Add(new ClassificationRule {
                Id = "tray-ladder", Description = "Ladder-type cable tray",
                Categories = new List<string> { "OST_CableTray", "OST_CableTrayFitting" },
                FormFactor = ServiceFormFactor.Ladder, Confidence = ParseConfidence.Medium,
                AnyOf = new List<ClassificationCondition> { Word("LADDER"), Contains("SCALA") }
            });
            // Tray rules are limited by category, so "MESH" or "BASKET" in a non-tray name never
            // sets a form factor.
            rules.Add(new ClassificationRule {
                Id = "tray-basket", Description = "Basket-type cable tray",
                Categories = new List<string> { "OST_CableTray", "OST_CableTrayFitting" },
                FormFactor = ServiceFormFactor.Basket, Confidence = ParseConfidence.Medium,
                AnyOf = new List<ClassificationCondition> { Word("BASKET"), Word("MESH"), Word("WIRE TRAY") }
            });

            // The list order is the matching order; reordering it changes which material a service
            // gets.
            return rules;
        }

        /// <summary>
        /// Insulation keywords are plain strings, not conditions, so their matching is decided by
        /// whatever reads InsulationRule.
        /// </summary>
        private static List<InsulationRule> BuildDefaultInsulationRules() => new List<InsulationRule> {
            Insulation("ins-mineral",    InsulationKind.MineralWool, ParseConfidence.High,
                "MINERAL WOOL", "ROCKWOOL", "ROCK WOOL", "STONE WOOL", "GLASS WOOL", "LANA MINERALE", "LANA DI ROCCIA"),
            Insulation("ins-phenolic",   InsulationKind.Phenolic,    ParseConfidence.High,   "PHENOLIC", "KOOLTHERM", "FENOLIC"),
            Insulation("ins-elastomeric",InsulationKind.Elastomeric, ParseConfidence.High,   "ELASTOMERIC", "ARMAFLEX", "NITRILE", "K-FLEX", "KAIFLEX", "EPDM"),
            Insulation("ins-pir",        InsulationKind.Pir,         ParseConfidence.High,   "PIR", "POLYISOCYANURATE"),
            Insulation("ins-pur",        InsulationKind.Pur,         ParseConfidence.High,   "PUR", "POLYURETHANE", "POLIURETANO")
        };

        /// <summary>A built-in material rule, with its id, its spellings, and the material it yields.</summary>
        private static ClassificationRule Material(string id, string description, ServiceMaterial material,
            string detail, ParseConfidence confidence, params ClassificationCondition[] anyOf) => new ClassificationRule {
                Id = id, Description = description, Material = material, Detail = detail, Confidence = confidence,
                AnyOf = new List<ClassificationCondition>(anyOf)
            };

        /// <summary>
        /// The keyword array is copied into a new list, so each call yields rules that can be
        /// edited independently.
        /// </summary>
        private static InsulationRule Insulation(string id, InsulationKind kind, ParseConfidence confidence,
            params string[] keywords) => new InsulationRule {
                Id = id, Kind = kind, Confidence = confidence, Keywords = new List<string>(keywords)
            };

        /// <summary>One line of the spellings a material or type rule is written from.</summary>
        private static ClassificationCondition Contains(string value) => new ClassificationCondition {
            Field = ClassificationField.AnyName, Operator = ClassificationOperator.Contains, Value = value
        };

        /// <summary>A whole word, for spellings short enough to be read inside another one.</summary>
        private static ClassificationCondition Word(string value) => new ClassificationCondition {
            Field = ClassificationField.AnyName, Operator = ClassificationOperator.ContainsWord, Value = value
        };
        #endregion
    }
}
