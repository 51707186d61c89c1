using System;
using System.Collections.Generic;
using System.Globalization;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Gathers the material names a model carries into one finding per name and side, and says what
    /// the software already makes of each one under the project's settings.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A host name is read the way a host's layers are, by <see cref="MaterialFamilyClassifier"/>,
    /// and is mapped when one of the project's host construction rules speaks for it. A service name
    /// is read the way a service's materials are, by <see cref="ServiceClassifier"/> in each category
    /// it was found in, and is mapped when the rule that decides it is the project's own.
    /// </para>
    /// <para>
    /// Nothing here writes: the findings are what a reviewer answers, and the answers are recorded by
    /// <see cref="MaterialMapping"/>.
    /// </para>
    /// </remarks>
    public static class MaterialSurvey
    {
        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        /// <summary>The ids of the classification rules this version ships, read once from the defaults.</summary>
        private static readonly HashSet<string> BuiltInRuleIds = ReadBuiltInRuleIds();

        /// <summary>
        /// Whether <paramref name="ruleId"/> is one of the classification rules this version ships, as
        /// opposed to one a project wrote. Blank is not a rule at all.
        /// </summary>
        public static bool IsBuiltIn(string? ruleId)
        {
            return !string.IsNullOrWhiteSpace(ruleId) && BuiltInRuleIds.Contains(ruleId.Trim());
        }

        /// <summary>
        /// One finding per side and name (names compared trimmed and without regard to case), hosts
        /// first, each side in name order with the nameless group last.
        /// </summary>
        public static IReadOnlyList<MaterialFinding> Summarise(
            IReadOnlyList<MaterialObservation>? observations,
            ParameterMappingSettings mappings,
            ServiceClassificationSettings classification)
        {
            if (mappings == null)
            {
                throw new ArgumentNullException(nameof(mappings));
            }

            if (classification == null)
            {
                throw new ArgumentNullException(nameof(classification));
            }

            var groups = new Dictionary<string, List<MaterialObservation>>(StringComparer.OrdinalIgnoreCase);
            var keys = new List<string>();
            foreach (MaterialObservation observation in observations ?? Array.Empty<MaterialObservation>())
            {
                if (observation == null)
                {
                    continue;
                }

                string key = observation.Side.ToString() + "|" + observation.MaterialName;
                if (!groups.TryGetValue(key, out List<MaterialObservation> group))
                {
                    group = new List<MaterialObservation>();
                    groups[key] = group;
                    keys.Add(key);
                }

                group.Add(observation);
            }

            var classifier = new ServiceClassifier(classification);
            var findings = new List<MaterialFinding>(keys.Count);
            foreach (string key in keys)
            {
                List<MaterialObservation> group = groups[key];
                findings.Add(group[0].Side == MaterialSide.Host
                    ? Host(group, mappings)
                    : Service(group, classification, classifier));
            }

            findings.Sort(Order);
            return findings;
        }

        // ------------------------------------------------------------------ hosts

        private static MaterialFinding Host(List<MaterialObservation> group, ParameterMappingSettings mappings)
        {
            string name = group[0].MaterialName;
            HostKind kind = Common(group, o => o.HostKind, HostKind.Unknown);

            if (name.Length == 0)
            {
                return Finding(group, MaterialStanding.TooGeneral, HostMaterialFamily.Unknown, ServiceMaterial.Unknown, kind, ServiceType.Unknown,
                    Carry(Elements(group), "host") + " no layer material at all, so there is no name to read or to record. "
                    + "Only the model can fix this: give the layers a material.");
            }

            HostConstructionRule? rule = RecordedFor(name, group, mappings.HostConstructionRules);
            if (rule != null)
            {
                return Finding(group, MaterialStanding.Mapped, rule.Construction, ServiceMaterial.Unknown, kind, ServiceType.Unknown,
                    "This project records '" + rule.Contains.Trim() + "' as " + Words(rule.Construction)
                    + (string.IsNullOrWhiteSpace(rule.Id) ? "." : " (rule '" + rule.Id + "')."));
            }

            // The name is read as a one-layer host of its kind, with no type name beside it, so only
            // the name's own words decide.
            var layers = new[] { new MaterialLayer(name, Length.FromMillimetres(100d), string.Empty, false, false) };
            (HostMaterialFamily family, ValueProvenance _) = MaterialFamilyClassifier.Classify(layers, null, null, kind);

            if (family == HostMaterialFamily.Unknown)
            {
                return Finding(group, MaterialStanding.Unrecognised, family, ServiceMaterial.Unknown, kind, ServiceType.Unknown,
                    "Nothing in the name says what the host is built from, so a host made of it cannot be matched against a tested system. "
                    + "Choose its construction.");
            }

            if (IsBroad(family))
            {
                return Finding(group, MaterialStanding.Incomplete, family, ServiceMaterial.Unknown, kind, ServiceType.Unknown,
                    "Read only as " + Words(family) + ", which is a group of constructions rather than one a tested system is documented for. "
                    + "Choose which it is.");
            }

            return Finding(group, MaterialStanding.Recognised, family, ServiceMaterial.Unknown, kind, ServiceType.Unknown,
                "Read as " + Words(family) + " from the name.");
        }

        /// <summary>
        /// The first of the project's rules that speaks for the name on any kind of host it was found
        /// on, in rule order, as the classifier would try them.
        /// </summary>
        private static HostConstructionRule? RecordedFor(string name, List<MaterialObservation> group, IReadOnlyList<HostConstructionRule>? rules)
        {
            if (rules == null)
            {
                return null;
            }

            foreach (HostConstructionRule rule in rules)
            {
                if (rule == null)
                {
                    continue;
                }

                foreach (MaterialObservation observation in group)
                {
                    if (rule.Matches(observation.HostKind, name))
                    {
                        return rule;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The broad groupings of the family list come before its finer families, which start at 10;
        /// a broad one names a group of constructions, not one.
        /// </summary>
        private static bool IsBroad(HostMaterialFamily family)
        {
            int value = (int)family;
            return value > (int)HostMaterialFamily.Unknown && value < (int)HostMaterialFamily.ReinforcedConcrete;
        }

        // ------------------------------------------------------------------ services

        private static MaterialFinding Service(
            List<MaterialObservation> group,
            ServiceClassificationSettings classification,
            ServiceClassifier classifier)
        {
            string name = group[0].MaterialName;
            IReadOnlyList<string> categories = Categories(group);
            ServiceType type = ServiceTypeOf(group);

            if (name.Length == 0)
            {
                return Finding(group, MaterialStanding.TooGeneral, HostMaterialFamily.Unknown, ServiceMaterial.Unknown, HostKind.Unknown, type,
                    Carry(Elements(group), "service") + " no material at all, so they are classified on their names alone "
                    + "and nothing can be recorded for them here. Only the model can fix this: give them a material.");
            }

            // The name is read in each category it was found in, because both the ignore list and the
            // rules can be limited to categories. A name with no category is read once, everywhere.
            var contexts = new List<string>(categories);
            if (contexts.Count == 0)
            {
                contexts.Add(string.Empty);
            }

            var readable = new List<string>();
            foreach (string category in contexts)
            {
                if (!Ignored(classification, name, category))
                {
                    readable.Add(category);
                }
            }

            if (readable.Count == 0)
            {
                return Finding(group, MaterialStanding.NotTheServiceMaterial, HostMaterialFamily.Unknown, ServiceMaterial.Unknown, HostKind.Unknown, type,
                    "This project records '" + name + "' as not what the service is made of - a finish, a colour or a part "
                    + "that is not inside the opening - so it is set aside before the service is classified.");
            }

            ServiceClassificationResult? mapped = null;
            ServiceClassificationResult? unread = null;
            ServiceClassificationResult? general = null;
            ServiceClassificationResult? recognised = null;
            foreach (string category in readable)
            {
                ServiceClassificationResult result = classifier.Classify(Probe(name, category));
                if (!result.IsMaterialEstablished)
                {
                    unread = unread ?? result;
                }
                else if (!string.IsNullOrWhiteSpace(result.MaterialRuleId) && !IsBuiltIn(result.MaterialRuleId))
                {
                    mapped = mapped ?? result;
                }
                else if (result.MaterialConfidence <= ParseConfidence.Low)
                {
                    general = general ?? result;
                }
                else
                {
                    recognised = recognised ?? result;
                }
            }

            // The project's own answer speaks first, then what is missing, so a name read in one
            // category and not in another is offered to be answered.
            if (mapped != null)
            {
                return Finding(group, MaterialStanding.Mapped, HostMaterialFamily.Unknown, mapped.Material, HostKind.Unknown, type,
                    "This project records '" + name + "' as " + Words(mapped.Material) + " (rule '" + mapped.MaterialRuleId + "').");
            }

            if (unread != null)
            {
                return Finding(group, MaterialStanding.Unrecognised, HostMaterialFamily.Unknown, ServiceMaterial.Unknown, HostKind.Unknown, type,
                    string.IsNullOrWhiteSpace(unread.MaterialConflict)
                        ? "Nothing in the name says what the service is made of. Choose its material, or record that it is not the service's material."
                        : unread.MaterialConflict);
            }

            if (general != null)
            {
                return Finding(group, MaterialStanding.Incomplete, HostMaterialFamily.Unknown, general.Material, HostKind.Unknown, type,
                    "Read only as " + Words(general.Material) + " (rule '" + general.MaterialRuleId + "'), which does not say which material "
                    + "it is, and a tested system is documented for one. Choose which it is.");
            }

            return Finding(group, MaterialStanding.Recognised, HostMaterialFamily.Unknown, recognised!.Material, HostKind.Unknown, type,
                "Read as " + Words(recognised.Material) + " by rule '" + recognised.MaterialRuleId + "'.");
        }

        /// <summary>A service carrying only this name in this category, for the classifier to read.</summary>
        private static MepCandidate Probe(string name, string category)
        {
            return new MepCandidate(
                new ElementRef("material-survey", 0),
                builtInCategory: category,
                categoryName: CategoryCatalogue.Words(category),
                familyName: string.Empty,
                typeName: string.Empty,
                boundingBox: new Box3(new Point3(0d, 0d, 0d), new Point3(0d, 0d, 0d)),
                serviceType: ServiceType.Unknown,
                formFactor: ServiceFormFactor.Unknown,
                outerDiameter: null,
                width: null,
                height: null,
                systemName: null,
                materialNames: new[] { name },
                systemClassification: null,
                insulation: null,
                levelNames: null,
                parameters: new Dictionary<string, string>(),
                fabricationPartRunId: null,
                insulationElement: null);
        }

        private static bool Ignored(ServiceClassificationSettings classification, string name, string category)
        {
            if (classification.MaterialNamesToIgnore == null)
            {
                return false;
            }

            foreach (IgnoredMaterialName ignored in classification.MaterialNamesToIgnore)
            {
                if (ignored != null && ignored.Covers(name, category.Length == 0 ? null : category))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The kind of service the name is on: what the reader said, else what its category says;
        /// Unknown when the elements disagree.
        /// </summary>
        private static ServiceType ServiceTypeOf(List<MaterialObservation> group)
        {
            return Common(group, o => o.ServiceType != ServiceType.Unknown ? o.ServiceType : CategoryCatalogue.Read(o.CategoryName).Type, ServiceType.Unknown);
        }

        // ------------------------------------------------------------------ shared

        private static MaterialFinding Finding(
            List<MaterialObservation> group,
            MaterialStanding standing,
            HostMaterialFamily construction,
            ServiceMaterial material,
            HostKind kind,
            ServiceType type,
            string explanation)
        {
            var refs = new List<MaterialElementRef>();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            var sources = new List<string>();
            var categoryCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var categoryOrder = new List<string>();
            int elements = 0;

            foreach (MaterialObservation observation in group)
            {
                // One element can carry the same name on two layers; it is one element.
                if (!seen.Add(ElementKey(observation)))
                {
                    continue;
                }

                elements++;
                if (refs.Count < MaterialFinding.ElementCap)
                {
                    refs.Add(new MaterialElementRef(observation.ElementId, observation.IsLink, observation.SourceName));
                }

                if (observation.SourceName.Length > 0 && !sources.Exists(s => string.Equals(s, observation.SourceName, StringComparison.OrdinalIgnoreCase)))
                {
                    sources.Add(observation.SourceName);
                }

                string category = observation.CategoryName;
                if (!categoryCounts.ContainsKey(category))
                {
                    categoryCounts[category] = 0;
                    categoryOrder.Add(category);
                }

                categoryCounts[category]++;
            }

            var where = new List<string>(categoryOrder.Count);
            var contexts = new List<string>(categoryOrder.Count);
            foreach (string category in categoryOrder)
            {
                string label = category.Length == 0 ? "(no category)" : CategoryCatalogue.Words(category);
                where.Add(label + " (" + categoryCounts[category].ToString(Culture) + ")");
                if (category.Length > 0)
                {
                    contexts.Add(category);
                }
            }

            return new MaterialFinding(
                group[0].MaterialName,
                group[0].Side,
                standing,
                construction,
                material,
                kind,
                type,
                explanation,
                contexts,
                string.Join(", ", where),
                string.Join(", ", sources),
                elements,
                refs);
        }

        private static IReadOnlyList<string> Categories(List<MaterialObservation> group)
        {
            var categories = new List<string>();
            foreach (MaterialObservation observation in group)
            {
                if (observation.CategoryName.Length > 0
                    && !categories.Exists(c => string.Equals(c, observation.CategoryName, StringComparison.OrdinalIgnoreCase)))
                {
                    categories.Add(observation.CategoryName);
                }
            }

            return categories;
        }

        private static int Elements(List<MaterialObservation> group)
        {
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (MaterialObservation observation in group)
            {
                seen.Add(ElementKey(observation));
            }

            return seen.Count;
        }

        private static string ElementKey(MaterialObservation observation)
        {
            return observation.SourceName + "|" + observation.ElementId.ToString(Culture);
        }

        /// <summary>The one value every observation agrees on, else <paramref name="mixed"/>.</summary>
        private static T Common<T>(List<MaterialObservation> group, Func<MaterialObservation, T> read, T mixed)
        {
            T first = read(group[0]);
            for (int i = 1; i < group.Count; i++)
            {
                if (!EqualityComparer<T>.Default.Equals(read(group[i]), first))
                {
                    return mixed;
                }
            }

            return first;
        }

        private static int Order(MaterialFinding first, MaterialFinding second)
        {
            if (first.Side != second.Side)
            {
                return first.Side == MaterialSide.Host ? -1 : 1;
            }

            // The nameless group goes last on its side, after every name.
            if ((first.MaterialName.Length == 0) != (second.MaterialName.Length == 0))
            {
                return first.MaterialName.Length == 0 ? 1 : -1;
            }

            return StringComparer.OrdinalIgnoreCase.Compare(first.MaterialName, second.MaterialName);
        }

        /// <summary>"1 host element carries", "3 host elements carry".</summary>
        private static string Carry(int howMany, string noun)
        {
            return howMany.ToString(Culture) + " " + noun + (howMany == 1 ? " element carries" : " elements carry");
        }

        private static string Words(Enum value)
        {
            return LibraryRowProjector.Words(value).ToLowerInvariant();
        }

        private static HashSet<string> ReadBuiltInRuleIds()
        {
            var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (ClassificationRule rule in ServiceClassificationSettings.CreateDefault().Rules)
            {
                if (!string.IsNullOrWhiteSpace(rule.Id))
                {
                    ids.Add(rule.Id);
                }
            }

            return ids;
        }
    }
}
