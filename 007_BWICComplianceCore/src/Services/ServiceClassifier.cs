/*
 * Classifies an MEP candidate into a service type, material, form factor and detail by walking the
 * configured rules in order, where the first matching rule to supply each value keeps it. Material
 * names the settings mark as ignorable are removed before any rule is tested, and Matches,
 * Evaluate, Evidence and Compare decide whether a rule applies. After the rules, the category can
 * still supply a type, the candidate's own form factor fills a gap, and Contradiction can withdraw
 * the chosen material when other claims dispute it. ClassifyInsulation is separate, filling an
 * unknown insulation kind by keyword. The instance holds only the settings, so one classifier can
 * be reused across candidates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Applies a project's classification rules to what a model said about a service.
    ///
    /// Every rule that contributes to the answer is recorded, so it can be shown WHICH names and types
    /// decided the classification rather than trusting a bare answer.
    /// </summary>
    public sealed class ServiceClassifier
    {
        /// <summary>
        /// Bounds each regular expression match; a match that runs out of time is treated as no
        /// match in Compare.
        /// </summary>
        private static readonly TimeSpan RegexTimeout = TimeSpan.FromMilliseconds(250);

        private readonly ServiceClassificationSettings _settings;

        public ServiceClassifier(ServiceClassificationSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        /// <summary>Classifies one MEP element found where an opening was cut.</summary>
        public ServiceClassificationResult Classify(MepCandidate candidate)
        {
            if (candidate == null)
            {
                throw new ArgumentNullException(nameof(candidate));
            }

            // Null means no rule has supplied this value yet; the first rule that does keeps it,
            // so rule order is precedence.
            ServiceType? type = null;
            ServiceMaterial? material = null;
            ServiceFormFactor? formFactor = null;
            string detail = null;

            // Confidence stays Failed until a value is actually set, and is forced back to Failed
            // in the result if it never is.
            ParseConfidence typeConfidence = ParseConfidence.Failed;
            ParseConfidence materialConfidence = ParseConfidence.Failed;

            string typeRule = null;
            string materialRule = null;
            var firedRules = new List<string>();

            // A material name the settings say is never evidence is withdrawn BEFORE the rules see the
            // list. Nothing is deleted: what was withdrawn is recorded in the result.
            IReadOnlyList<string> remaining = Remaining(candidate, out IReadOnlyList<string> ignored);

            // Every matching rule that names a material adds a claim here, even after a material
            // has been chosen, so later rules can still dispute the first choice.
            var materialClaims = new List<MaterialClaim>();

            foreach (ClassificationRule rule in _settings.Rules)
            {
                // Rules are tested against the filtered material list, so a withdrawn name can
                // neither satisfy nor exclude a rule.
                if (!rule.Enabled || rule.IsEmpty || !Matches(rule, candidate, remaining))
                {
                    continue;
                }

                // A rule is recorded as fired only when it filled at least one value. A rule that
                // matched but only added a material claim after the material was already set is
                // not listed.
                bool contributed = false;

                if (!type.HasValue && rule.ServiceType.HasValue)
                {
                    type = rule.ServiceType;
                    typeConfidence = rule.Confidence;
                    typeRule = rule.Id;
                    contributed = true;
                }

                if (rule.Material.HasValue)
                {
                    materialClaims.Add(new MaterialClaim(rule.Material.Value, rule.Confidence, rule.Id));

                    if (!material.HasValue)
                    {
                        material = rule.Material;
                        materialConfidence = rule.Confidence;
                        materialRule = rule.Id;
                        contributed = true;
                    }
                }

                if (!formFactor.HasValue && rule.FormFactor.HasValue)
                {
                    formFactor = rule.FormFactor;
                    contributed = true;
                }

                if (detail == null && !string.IsNullOrWhiteSpace(rule.Detail))
                {
                    detail = rule.Detail;
                    contributed = true;
                }

                if (contributed)
                {
                    firedRules.Add(rule.Id);
                }
            }

            // Category is the last resort, and a weak one: it says what KIND of thing this is, never
            // whether it is an exempt pipe. Firms can switch it off, which leaves the type unknown.
            if (!type.HasValue && _settings.AllowCategoryToEstablishType)
            {
                (ServiceType categoryType, ParseConfidence confidence) = FromCategory(candidate.BuiltInCategory);
                // An Unknown reading from the category leaves the type unset rather than recording
                // a rule.
                if (categoryType != ServiceType.Unknown)
                {
                    type = categoryType;
                    typeConfidence = confidence;
                    typeRule = "category";
                }
            }

            // The candidate's own form factor is used only when no rule supplied one, so rules
            // take precedence over the geometry.
            if (!formFactor.HasValue && candidate.FormFactor != ServiceFormFactor.Unknown)
            {
                formFactor = candidate.FormFactor;
            }

            // When the rules claim materials for this element that cannot both be true, and the other
            // claim is at least as confident as the chosen one, nothing says which part is inside the
            // wall. The material is then left UNESTABLISHED rather than chosen by rule order, and the
            // contradiction is reported with the result.
            string contradicted = Contradiction(material, materialConfidence, materialClaims);
            // Only the material is withdrawn on a contradiction; type, form factor and detail stay
            // as the rules set them.
            if (contradicted != null)
            {
                material = null;
                materialConfidence = ParseConfidence.Failed;
                materialRule = null;
            }

            // Each value that was never set becomes Unknown with Failed confidence.
            return new ServiceClassificationResult(
                type ?? ServiceType.Unknown,
                type.HasValue ? typeConfidence : ParseConfidence.Failed,
                material ?? ServiceMaterial.Unknown,
                material.HasValue ? materialConfidence : ParseConfidence.Failed,
                formFactor ?? ServiceFormFactor.Unknown,
                typeRule,
                materialRule,
                detail,
                firedRules,
                contradicted,
                ignored);
        }

        /// <summary>
        /// The candidate's material names with any the settings say are not material evidence
        /// withdrawn, and those withdrawn names.
        ///
        /// Nothing else about the candidate changes: its type name, and a parameter that happens to be
        /// named like a material, are untouched.
        /// </summary>
        private IReadOnlyList<string> Remaining(MepCandidate candidate, out IReadOnlyList<string> ignored)
        {
            // Starts empty so every early return reports nothing withdrawn.
            ignored = Array.Empty<string>();

            // With no ignore patterns or no material names there is nothing to filter, and the
            // candidate's own list is returned as it is.
            if (_settings.MaterialNamesToIgnore == null
                || _settings.MaterialNamesToIgnore.Count == 0
                || candidate.MaterialNames.Count == 0)
            {
                return candidate.MaterialNames;
            }

            var remaining = new List<string>(candidate.MaterialNames.Count);
            var withdrawn = new List<string>();

            foreach (string name in candidate.MaterialNames)
            {
                var covered = false;

                foreach (IgnoredMaterialName pattern in _settings.MaterialNamesToIgnore)
                {
                    // Null patterns are skipped, and the first pattern that covers the name for
                    // this category is enough to withdraw it.
                    if (pattern != null && pattern.Covers(name, candidate.BuiltInCategory))
                    {
                        covered = true;
                        break;
                    }
                }

                if (covered)
                {
                    withdrawn.Add(name);
                }
                else
                {
                    remaining.Add(name);
                }
            }

            ignored = withdrawn;
            return remaining;
        }

        /// <summary>
        /// What disputes the chosen material, or null when nothing does.
        ///
        /// A claim disputes it when the two materials cannot both be true and the claim is at least as
        /// confident as the chosen one.
        /// </summary>
        private static string Contradiction(
            ServiceMaterial? chosen,
            ParseConfidence confidence,
            IReadOnlyList<MaterialClaim> claims)
        {
            // With no chosen material, or fewer than two claims, there is nothing to dispute.
            if (!chosen.HasValue || claims.Count < 2)
            {
                return null;
            }

            var disputes = new List<string>();
            var seen = new HashSet<string>(StringComparer.Ordinal);

            foreach (MaterialClaim claim in claims)
            {
                // A claim is passed over when its material is compatible with the chosen one or
                // when its confidence ranks below the chosen confidence in the enum's order; an
                // equally confident conflicting claim still counts as a dispute.
                if (MaterialKinship.CanBothBeTrue(claim.Material, chosen.Value)
                    || claim.Confidence < confidence)
                {
                    continue;
                }

                string entry = LibraryRowProjector.Words(claim.Material) + " (" + claim.RuleId + ")";
                // The same material and rule text is listed once even if several claims produce
                // it.
                if (seen.Add(entry))
                {
                    disputes.Add(entry);
                }
            }

            if (disputes.Count == 0)
            {
                return null;
            }

            // The first claim in the list came from the rule that set the material, so its rule id
            // is the one shown beside the chosen material.
            return "The model states more than one material for this element and nothing says which of them is the part inside the opening: "
                + LibraryRowProjector.Words(chosen.Value) + " (" + claims[0].RuleId + "), " + string.Join(", ", disputes)
                + ". The material is left unestablished rather than chosen by rule order. In Map Materials, "
                + "record the names that are not what this service is made of — a grille, a gasket or a finish "
                + "is read correctly and is still not the part inside the wall.";
        }

        // ------------------------------------------------------------------ insulation

        /// <summary>
        /// Fills in an unknown insulation kind from the first rule whose keyword appears in the material
        /// name, ignoring case.
        ///
        /// A spec whose kind is already known, or that has no material name, is returned unchanged.
        /// </summary>
        public InsulationSpec ClassifyInsulation(InsulationSpec insulation)
        {
            // A null spec, or one whose kind is already known, is returned untouched.
            if (insulation == null || insulation.Kind != InsulationKind.Unknown)
            {
                return insulation;
            }

            // The name is upper-cased once and each keyword is upper-cased before an ordinal
            // search, making the match case-insensitive: "Mineral Wool Slab" matches the keyword
            // "wool".
            string name = (insulation.MaterialName ?? string.Empty).ToUpperInvariant();
            if (name.Length == 0)
            {
                return insulation;
            }

            // Rule order, then keyword order within a rule, decides the kind; the first keyword
            // found returns at once.
            foreach (InsulationRule rule in _settings.InsulationRules)
            {
                foreach (string keyword in rule.Keywords)
                {
                    if (string.IsNullOrWhiteSpace(keyword)
                        || name.IndexOf(keyword.ToUpperInvariant(), StringComparison.Ordinal) < 0)
                    {
                        continue;
                    }

                    // Only the kind and the provenance change; the name, thickness, continuity and
                    // coverage are copied across.
                    return new InsulationSpec(
                        rule.Kind,
                        insulation.MaterialName,
                        insulation.Thickness,
                        insulation.Continuity,
                        ValueProvenance.FromNaming(
                            "insulation name",
                            string.Format(CultureInfo.InvariantCulture,
                                "Identified as {0} by rule '{1}' from '{2}'.", rule.Kind, rule.Id, insulation.MaterialName))
                            .WithConfidence(rule.Confidence),
                        insulation.CoversTheWholeService);
                }
            }

            // No keyword matched, so the kind stays Unknown.
            return insulation;
        }

        // ------------------------------------------------------------------ matching

        private bool Matches(ClassificationRule rule, MepCandidate candidate, IReadOnlyList<string> materials)
        {
            // An empty category list places no limit on the category.
            if (rule.Categories.Count > 0 && !MatchesCategory(rule.Categories, candidate.BuiltInCategory))
            {
                return false;
            }

            // Every AllOf condition must hold, no NoneOf condition may hold, and at least one
            // AnyOf condition must hold unless the AnyOf list is empty.
            foreach (ClassificationCondition condition in rule.AllOf)
            {
                if (!Evaluate(condition, candidate, materials))
                {
                    return false;
                }
            }

            foreach (ClassificationCondition condition in rule.NoneOf)
            {
                if (Evaluate(condition, candidate, materials))
                {
                    return false;
                }
            }

            if (rule.AnyOf.Count == 0)
            {
                return true;
            }

            foreach (ClassificationCondition condition in rule.AnyOf)
            {
                if (Evaluate(condition, candidate, materials))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool MatchesCategory(IReadOnlyList<string> categories, string category)
        {
            foreach (string expected in categories)
            {
                if (string.Equals(expected, category, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool Evaluate(
            ClassificationCondition condition,
            MepCandidate candidate,
            IReadOnlyList<string> materials)
        {
            // A condition with a blank value never holds: in AllOf it blocks the rule, in NoneOf
            // it never excludes, in AnyOf it never satisfies.
            if (condition == null || string.IsNullOrWhiteSpace(condition.Value))
            {
                return false;
            }

            // One piece of evidence satisfying the comparison is enough; blank evidence is
            // skipped.
            foreach (string evidence in Evidence(condition, candidate, materials))
            {
                if (!string.IsNullOrWhiteSpace(evidence) && Compare(condition, evidence))
                {
                    return true;
                }
            }
            return false;
        }

        private static IEnumerable<string> Evidence(
            ClassificationCondition condition,
            MepCandidate candidate,
            IReadOnlyList<string> materials)
        {
            switch (condition.Field)
            {
                case ClassificationField.Category:
                    // A category condition is tested against both the built-in category and the
                    // display name.
                    yield return candidate.BuiltInCategory;
                    yield return candidate.CategoryName;
                    break;

                case ClassificationField.FamilyName:
                    yield return candidate.FamilyName;
                    break;

                case ClassificationField.TypeName:
                    yield return candidate.TypeName;
                    break;

                case ClassificationField.SystemName:
                    // A missing system name or classification becomes empty, which Evaluate then
                    // skips.
                    yield return candidate.SystemName ?? string.Empty;
                    break;

                case ClassificationField.SystemClassification:
                    yield return candidate.SystemClassification ?? string.Empty;
                    break;

                // MaterialName compares the identified form of each remaining name, while
                // MaterialNameAsSpelt below compares the names exactly as given.
                case ClassificationField.MaterialName:
                    foreach (string material in materials)
                    {
                        yield return MaterialNaming.Identify(material);
                    }
                    break;

                case ClassificationField.MaterialNameAsSpelt:
                    foreach (string material in materials)
                    {
                        yield return material;
                    }
                    break;

                case ClassificationField.ParameterValue:
                    // A parameter that is unnamed in the condition, or absent on the candidate,
                    // yields no evidence, so the condition does not hold.
                    if (!string.IsNullOrWhiteSpace(condition.ParameterName)
                        && candidate.Parameters.TryGetValue(condition.ParameterName, out string value))
                    {
                        yield return value;
                    }
                    break;

                // Any searches the identified material names, type, family and system fields, but
                // not the category or the parameters.
                default:   // Any
                    foreach (string material in materials)
                    {
                        yield return MaterialNaming.Identify(material);
                    }
                    yield return candidate.TypeName;
                    yield return candidate.FamilyName;
                    yield return candidate.SystemName ?? string.Empty;
                    yield return candidate.SystemClassification ?? string.Empty;
                    break;
            }
        }

        private static bool Compare(ClassificationCondition condition, string evidence)
        {
            // Both sides are upper-cased and compared ordinally, making every operator except
            // Regex case-insensitive; Regex uses the original texts with IgnoreCase.
            string actual = evidence.ToUpperInvariant();
            string expected = condition.Value.ToUpperInvariant();

            switch (condition.Operator)
            {
                case ClassificationOperator.Equals:
                    return string.Equals(actual, expected, StringComparison.Ordinal);

                case ClassificationOperator.StartsWith:
                    return actual.StartsWith(expected, StringComparison.Ordinal);

                case ClassificationOperator.EndsWith:
                    return actual.EndsWith(expected, StringComparison.Ordinal);

                case ClassificationOperator.Regex:
                    try
                    {
                        return Regex.IsMatch(
                            evidence,
                            condition.Value,
                            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase,
                            RegexTimeout);
                    }
                    catch (ArgumentException)
                    {
                        return false;   // A rule with a broken pattern never fires.
                    }
                    catch (RegexMatchTimeoutException)
                    {
                        // A pattern that takes longer than the timeout is likewise treated as not
                        // matching.
                        return false;
                    }

                case ClassificationOperator.ContainsWord:
                    return ContainsWord(actual, expected);

                // Plain Contains matches fragments, so "OIL" is found inside "BOIL".
                default:   // Contains
                    return actual.IndexOf(expected, StringComparison.Ordinal) >= 0;
            }
        }

        /// <summary>
        /// Contains the word, not the fragment: "Boil-over pipe" is not a match for "OIL". A hyphen or a
        /// space counts as a boundary; a letter or a digit does not.
        /// </summary>
        private static bool ContainsWord(string text, string word)
        {
            int start = 0;
            // Each search restarts one character after the last hit, so a later occurrence is
            // still found. For "BOIL-OVER OIL" and "OIL", the hit at 1 fails on 'B', then the hit
            // at 10 has a space before it and the end after it, so it matches.
            while (start <= text.Length - word.Length)
            {
                int found = text.IndexOf(word, start, StringComparison.Ordinal);
                if (found < 0)
                {
                    return false;
                }

                bool leftEdge = found == 0 || !IsWordCharacter(text[found - 1]);
                int after = found + word.Length;
                // Past the end of the text counts as a boundary, as the start of the text does on
                // the left.
                bool rightEdge = after >= text.Length || !IsWordCharacter(text[after]);

                if (leftEdge && rightEdge)
                {
                    return true;
                }

                start = found + 1;
            }
            return false;
        }

        /// <summary>
        /// Any character that is not a letter or digit is a boundary, so hyphens, spaces,
        /// underscores and punctuation all separate words.
        /// </summary>
        private static bool IsWordCharacter(char value) => char.IsLetterOrDigit(value);

        // ------------------------------------------------------------------ category fallback

        private static (ServiceType Type, ParseConfidence Confidence) FromCategory(string builtInCategory)
        {
            // The category reading supplies both the type and its confidence; Classify ignores it
            // when the type is Unknown.
            CategoryReading reading = CategoryCatalogue.Read(builtInCategory);
            return (reading.Type, reading.Confidence);
        }

        // ------------------------------------------------------------------ material claims

        /// <summary>
        /// One material a rule claimed for an element, with the rule it came from.
        /// </summary>
        private readonly struct MaterialClaim
        {
            public MaterialClaim(ServiceMaterial material, ParseConfidence confidence, string ruleId)
            {
                Material = material;
                Confidence = confidence;
                // A null rule id becomes empty, so the dispute text never prints a null id.
                RuleId = ruleId ?? string.Empty;
            }

            public ServiceMaterial Material { get; }
            public ParseConfidence Confidence { get; }
            public string RuleId { get; }
        }
    }
}
