using System;
using System.Collections.Generic;
using System.Text;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Core.Configuration {
    /// <summary>
    /// Records what a material name found in the model means, in the project settings the next
    /// scan reads: a host name as a construction, a service name as a material or as not the
    /// service's material at all.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A host name is mapped <b>universally</b>: it stands for one construction wherever it
    /// appears. A service name is mapped <b>in context</b>: the rule is limited to the categories
    /// of the kind of service it was found on, when that kind is known.
    /// </para>
    /// <para>
    /// A service mapping is a classification rule whose id starts "map-" and whose condition is
    /// the material name as spelt, matched exactly. Such rules go ahead of the built-in rules, so
    /// the project's own answer is read first.
    /// </para>
    /// </remarks>
    public static class MaterialMapping {
        /// <summary>What recording one answer did.</summary>
        public enum Outcome {
            /// <summary>A new mapping was written where none was.</summary>
            Added,
            /// <summary>An answer already recorded for the name was changed or cleared.</summary>
            Reviewed,
            /// <summary>The name was recorded as not the service's material.</summary>
            Recorded,
            /// <summary>What is recorded already says this; nothing was written.</summary>
            Unchanged,
            /// <summary>The answer cannot be recorded, and the message says why.</summary>
            Refused
        }

        /// <summary>How every mapping's id starts, and what tells it apart from a built-in rule.</summary>
        private const string MappingPrefix = "map-";

        /// <summary>How a host mapping's id starts.</summary>
        private const string HostPrefix = "map-host-";

        /// <summary>
        /// Records that a host layer or type named <paramref name="materialName"/> is
        /// <paramref name="construction"/>, wherever it appears.
        /// </summary>
        public static (Outcome Outcome, string Message) MapHost(
            ParameterMappingSettings mappings, string materialName, HostMaterialFamily construction) {
            if (mappings == null) {
                throw new ArgumentNullException(nameof(mappings));
            }

            string name = (materialName ?? string.Empty).Trim();
            if (name.Length == 0) {
                return (Outcome.Refused, "A host with no material name cannot be recorded: there is no name to recognise it by.");
            }
            if (construction == HostMaterialFamily.Unknown || !Enum.IsDefined(typeof(HostMaterialFamily), construction)) {
                return (Outcome.Refused, "'" + name + "' was not recorded: no construction was chosen for it.");
            }

            if (mappings.HostConstructionRules == null) {
                mappings.HostConstructionRules = new List<HostConstructionRule>();
            }
            List<HostConstructionRule> rules = mappings.HostConstructionRules;
            string words = Words(construction).ToLowerInvariant();

            foreach (HostConstructionRule rule in rules) {
                // Only a rule for every kind of host is the same answer; one limited to a kind was
                // written by hand for a narrower purpose and is left alone.
                if (rule == null || rule.Kind.HasValue || !SameName(rule.Contains, name)) {
                    continue;
                }
                if (rule.Construction == construction) {
                    return (Outcome.Unchanged, "'" + name + "' is already recorded as " + words + ".");
                }
                HostMaterialFamily was = rule.Construction;
                rule.Construction = construction;
                return (Outcome.Reviewed, "'" + name + "' is now recorded as " + words + " rather than " + Words(was).ToLowerInvariant() + ".");
            }

            var added = new HostConstructionRule {
                Id = UniqueId(HostPrefix + Slug(name), rules.ConvertAll(r => r?.Id)),
                Contains = name,
                Construction = construction
            };

            // A rule is matched by containment, so a longer name goes ahead of a shorter one it
            // contains: "Brick Common" must be read before "Brick" can claim it.
            int at = rules.FindIndex(r => r != null
                && !string.IsNullOrWhiteSpace(r.Contains)
                && name.IndexOf(r.Contains.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            if (at < 0) {
                rules.Add(added);
            } else {
                rules.Insert(at, added);
            }
            return (Outcome.Added, "'" + name + "' recorded as " + words + " wherever it appears in a host.");
        }

        /// <summary>
        /// Records that a service whose material is named <paramref name="materialName"/> is made
        /// of <paramref name="material"/>, on services of <paramref name="serviceType"/> when that
        /// is known.
        /// </summary>
        public static (Outcome Outcome, string Message) MapService(
            ServiceClassificationSettings classification, string materialName, ServiceMaterial material,
            ServiceType? serviceType) {
            if (classification == null) {
                throw new ArgumentNullException(nameof(classification));
            }

            string name = (materialName ?? string.Empty).Trim();
            if (name.Length == 0) {
                return (Outcome.Refused, "A service with no material name cannot be mapped: there is no name to recognise it by.");
            }
            if (material == ServiceMaterial.Unknown || !Enum.IsDefined(typeof(ServiceMaterial), material)) {
                return (Outcome.Refused, "'" + name + "' was not recorded: no material was chosen for it.");
            }

            EnsureLists(classification);
            List<string> context = ContextOf(serviceType);
            string where = context.Count == 0 ? string.Empty : " on " + Words(serviceType.Value).ToLowerInvariant() + " services";
            string words = Words(material);

            // Naming the material takes back an earlier "not the service material".
            int unignored = RemoveIgnored(classification, name);

            ClassificationRule existing = FindMapping(classification.Rules, name, context);
            if (existing != null) {
                if (existing.Material == material && existing.Enabled && unignored == 0) {
                    return (Outcome.Unchanged, "'" + name + "' is already recorded as " + words + where + ".");
                }
                ServiceMaterial? was = existing.Material;
                existing.Material = material;
                existing.Enabled = true;
                existing.Description = Description(name, words, where);
                return (Outcome.Reviewed, "'" + name + "' is now recorded as " + words + where
                    + (was.HasValue && was.Value != material ? " rather than " + Words(was.Value) : string.Empty) + ".");
            }

            var rule = new ClassificationRule {
                Id = UniqueId(MappingPrefix + Slug(name) + (context.Count == 0 ? string.Empty : "-" + Slug(serviceType.Value.ToString())),
                    classification.Rules.ConvertAll(r => r?.Id)),
                Description = Description(name, words, where),
                Categories = context,
                AnyOf = new List<ClassificationCondition> {
                    // The name as the model spells it, whole: a mapping names one material, not
                    // every name that happens to contain it.
                    new ClassificationCondition {
                        Field = ClassificationField.MaterialNameAsSpelt,
                        Operator = ClassificationOperator.Equals,
                        Value = name
                    }
                },
                Material = material,
                Confidence = ParseConfidence.High
            };
            classification.Rules.Insert(InsertionPoint(classification.Rules, context.Count > 0), rule);

            return unignored > 0
                ? (Outcome.Reviewed, "'" + name + "' is now recorded as " + words + where + ", and no longer as not the service material.")
                : (Outcome.Added, "'" + name + "' recorded as " + words + where + ".");
        }

        /// <summary>
        /// Records that <paramref name="materialName"/> is not what a service is made of — a finish,
        /// a colour, a gasket — in the categories of <paramref name="contexts"/>, or everywhere
        /// when none is given. Any mapping of the name is taken back.
        /// </summary>
        public static (Outcome Outcome, string Message) IgnoreService(
            ServiceClassificationSettings classification, string materialName, IEnumerable<string> contexts) {
            if (classification == null) {
                throw new ArgumentNullException(nameof(classification));
            }

            string name = (materialName ?? string.Empty).Trim();
            if (name.Length == 0) {
                return (Outcome.Refused, "A service with no material name has nothing to rule out.");
            }

            EnsureLists(classification);
            List<string> categories = Distinct(contexts);
            int unmapped = RemoveMappings(classification.Rules, name);

            IgnoredMaterialName existing = classification.MaterialNamesToIgnore.Find(i => i != null && SameName(i.Name, name));
            if (existing == null) {
                classification.MaterialNamesToIgnore.Add(new IgnoredMaterialName {
                    Name = name,
                    Categories = categories,
                    Note = "Recorded in Map Materials: not what the service is made of."
                });
                return (Outcome.Recorded, "'" + name + "' recorded as not the service material" + Where(categories)
                    + (unmapped > 0 ? ", and no longer as a material." : "."));
            }

            bool widened = false;
            if (existing.Categories == null) {
                existing.Categories = new List<string>();
            }
            // An entry with no categories already covers everywhere; one with some is widened.
            if (existing.Categories.Count > 0) {
                if (categories.Count == 0) {
                    existing.Categories.Clear();
                    widened = true;
                } else {
                    foreach (string category in categories) {
                        if (!existing.Categories.Exists(c => string.Equals(c, category, StringComparison.OrdinalIgnoreCase))) {
                            existing.Categories.Add(category);
                            widened = true;
                        }
                    }
                }
            }

            if (!widened && unmapped == 0) {
                return (Outcome.Unchanged, "'" + name + "' is already recorded as not the service material.");
            }
            return (Outcome.Reviewed, "'" + name + "' is now recorded as not the service material" + Where(existing.Categories)
                + (unmapped > 0 ? ", and no longer as a material." : "."));
        }

        /// <summary>
        /// Clears whatever is recorded for a service material name — a mapping or a ruling-out —
        /// so the name is read from its own words again.
        /// </summary>
        public static (Outcome Outcome, string Message) ForgetService(
            ServiceClassificationSettings classification, string materialName) {
            if (classification == null) {
                throw new ArgumentNullException(nameof(classification));
            }

            string name = (materialName ?? string.Empty).Trim();
            if (name.Length == 0) {
                return (Outcome.Refused, "A service with no material name has nothing recorded against it.");
            }

            EnsureLists(classification);
            int cleared = RemoveMappings(classification.Rules, name) + RemoveIgnored(classification, name);
            if (cleared == 0) {
                return (Outcome.Unchanged, "Nothing was recorded for '" + name + "', so there was nothing to clear.");
            }
            return (Outcome.Reviewed, "What was recorded for '" + name + "' was cleared; it is read from its own words again.");
        }

        /// <summary>
        /// Brings mappings written as substring matches up to exact matches, and names each one
        /// changed. A mapping names one material; as a substring it gave its reading to every other
        /// name containing it.
        /// </summary>
        public static IReadOnlyList<string> Modernise(ServiceClassificationSettings classification) {
            if (classification == null) {
                throw new ArgumentNullException(nameof(classification));
            }

            var modernised = new List<string>();
            if (classification.Rules == null) {
                return modernised;
            }

            foreach (ClassificationRule rule in classification.Rules) {
                if (rule == null || !IsMapping(rule)) {
                    continue;
                }
                string upgraded = null;
                foreach (ClassificationCondition condition in Conditions(rule)) {
                    if (IsMaterialCondition(condition) && condition.Operator == ClassificationOperator.Contains) {
                        condition.Operator = ClassificationOperator.Equals;
                        upgraded = upgraded ?? condition.Value;
                    }
                }
                if (upgraded != null) {
                    modernised.Add("'" + upgraded + "' (" + rule.Id + ")");
                }
            }
            return modernised;
        }

        // ------------------------------------------------------------------ service rules

        /// <summary>Whether the rule was written by this class rather than shipped or hand-made.</summary>
        private static bool IsMapping(ClassificationRule rule)
            => rule.Id != null && rule.Id.StartsWith(MappingPrefix, StringComparison.OrdinalIgnoreCase);

        private static bool IsMaterialCondition(ClassificationCondition condition)
            => condition != null
               && (condition.Field == ClassificationField.MaterialName || condition.Field == ClassificationField.MaterialNameAsSpelt);

        private static IEnumerable<ClassificationCondition> Conditions(ClassificationRule rule) {
            if (rule.AllOf != null) {
                foreach (ClassificationCondition condition in rule.AllOf) {
                    yield return condition;
                }
            }
            if (rule.AnyOf != null) {
                foreach (ClassificationCondition condition in rule.AnyOf) {
                    yield return condition;
                }
            }
        }

        /// <summary>Whether a mapping rule speaks for this material name.</summary>
        private static bool Names(ClassificationRule rule, string name) {
            foreach (ClassificationCondition condition in Conditions(rule)) {
                if (IsMaterialCondition(condition) && SameName(condition.Value, name)) {
                    return true;
                }
            }
            return false;
        }

        private static ClassificationRule FindMapping(List<ClassificationRule> rules, string name, List<string> context) {
            return rules.Find(r => r != null && IsMapping(r) && Names(r, name) && SameCategories(r.Categories, context));
        }

        private static int RemoveMappings(List<ClassificationRule> rules, string name)
            => rules.RemoveAll(r => r != null && IsMapping(r) && Names(r, name));

        private static int RemoveIgnored(ServiceClassificationSettings classification, string name)
            => classification.MaterialNamesToIgnore.RemoveAll(i => i != null && SameName(i.Name, name));

        /// <summary>
        /// Where a new mapping goes: ahead of every rule that is not a mapping, a mapping limited
        /// to a kind of service ahead of one that is not.
        /// </summary>
        private static int InsertionPoint(List<ClassificationRule> rules, bool inContext) {
            if (inContext) {
                return 0;
            }
            int leading = 0;
            while (leading < rules.Count && rules[leading] != null && IsMapping(rules[leading])) {
                leading++;
            }
            return leading;
        }

        /// <summary>The categories a kind of service is found in; empty when the kind is not known.</summary>
        private static List<string> ContextOf(ServiceType? serviceType) {
            var categories = new List<string>();
            if (!serviceType.HasValue || serviceType.Value == ServiceType.Unknown) {
                return categories;
            }
            foreach (string category in CategoryCatalogue.SearchedByDefault) {
                if (CategoryCatalogue.Read(category).Type == serviceType.Value) {
                    categories.Add(category);
                }
            }
            return categories;
        }

        private static bool SameCategories(List<string> first, List<string> second) {
            var one = new HashSet<string>(first ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
            var other = new HashSet<string>(second ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
            return one.SetEquals(other);
        }

        private static void EnsureLists(ServiceClassificationSettings classification) {
            if (classification.Rules == null) {
                classification.Rules = new List<ClassificationRule>();
            }
            if (classification.MaterialNamesToIgnore == null) {
                classification.MaterialNamesToIgnore = new List<IgnoredMaterialName>();
            }
        }

        private static string Description(string name, string words, string where)
            => "Map Materials: '" + name + "' is " + words + where + ".";

        // ------------------------------------------------------------------ wording and ids

        /// <summary>Names compare trimmed and without regard to case, as the ignore list does.</summary>
        private static bool SameName(string first, string second)
            => string.Equals((first ?? string.Empty).Trim(), (second ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);

        private static List<string> Distinct(IEnumerable<string> values) {
            var distinct = new List<string>();
            if (values == null) {
                return distinct;
            }
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string value in values) {
                if (!string.IsNullOrWhiteSpace(value) && seen.Add(value.Trim())) {
                    distinct.Add(value.Trim());
                }
            }
            return distinct;
        }

        private static string Where(List<string> categories) {
            if (categories == null || categories.Count == 0) {
                return string.Empty;
            }
            return " in " + string.Join(", ", categories.ConvertAll(CategoryCatalogue.Words));
        }

        private static string Words(Enum value) => LibraryRowProjector.Words(value);

        /// <summary>"Pipe PVC-U 110mm" becomes "pipe-pvc-u-110mm".</summary>
        private static string Slug(string text) {
            var slug = new StringBuilder(text.Length);
            foreach (char c in text.ToLowerInvariant()) {
                if (char.IsLetterOrDigit(c)) {
                    slug.Append(c);
                } else if (slug.Length > 0 && slug[slug.Length - 1] != '-') {
                    slug.Append('-');
                }
            }
            string result = slug.ToString().Trim('-');
            if (result.Length > 40) {
                result = result.Substring(0, 40).Trim('-');
            }
            return result.Length == 0 ? "material" : result;
        }

        /// <summary>The id itself, or with a number after it when another rule already has it.</summary>
        private static string UniqueId(string id, List<string> taken) {
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string existing in taken) {
                if (!string.IsNullOrEmpty(existing)) {
                    used.Add(existing);
                }
            }
            if (!used.Contains(id)) {
                return id;
            }
            int suffix = 2;
            while (used.Contains(id + "-" + suffix)) {
                suffix++;
            }
            return id + "-" + suffix;
        }
    }
}
