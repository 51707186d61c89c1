/*
 * Checks the project configuration types through their public members. Each settings type's
 * CreateDefault result is run through its own Validate, where an empty problem list means valid.
 * Saved JSON is round-tripped with the same serializer options the store uses. Deliberately broken
 * settings are checked for the exact number of problem strings they raise. MaterialMapping answers
 * are checked against the rule lists they edit, and ScanScopePolicy warnings and candidate counts
 * are checked against one fixed offer. Every case builds its own settings, so no settings object
 * is shared between cases.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using Xunit;

namespace BWICCompliance.Tests;

/// <summary>
/// The project settings: what a fresh project starts with, what a saved file may not say, how
/// Map Materials records an answer, and what the scan-scope check warns about before a scan.
/// </summary>
public class SettingsTests
{
    /// <summary>The options the project settings store writes and reads with.</summary>
    private static readonly JsonSerializerOptions StoreOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() },
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        IgnoreReadOnlyProperties = true,
    };

    /// <summary>What a fresh project starts with, and how a saved file is read back.</summary>
    public class Defaults
    {
        /// <summary>
        /// Each row pairs a label with a deferred call, so a settings type whose CreateDefault or
        /// Validate throws fails only its own case, and the label names it in the failure.
        /// </summary>
        public static TheoryData<string, Func<IReadOnlyList<string>>> EveryDefault => new()
        {
            { "detection", () => BwicDetectionSettings.CreateDefault().Validate() },
            { "intersection", () => IntersectionSettings.CreateDefault().Validate() },
            { "parameter mappings", () => ParameterMappingSettings.CreateDefault().Validate() },
            { "write-back", () => ParameterWriteSettings.CreateDefault().Validate() },
            { "package mapping", () => PackageMappingSettings.CreateDefault().Validate() },
            { "assessment", () => AssessmentSettings.CreateDefault().Validate() },
        };

        [Theory]
        [MemberData(nameof(EveryDefault))]
        public void Every_default_passes_its_own_validation(string which, Func<IReadOnlyList<string>> validate)
        {
            // Validate runs twice here: the count decides the assertion, and the second call only
            // supplies the problem texts for the failure message.
            Assert.True(validate().Count == 0, which + ": " + string.Join(" | ", validate()));
        }

        /// <summary>
        /// Fills only family, type, category and parameters, passing the category for both category
        /// arguments; the id is "uid-" plus family plus type, so differently named rows get
        /// different ids. A null parameter set becomes an empty dictionary.
        /// </summary>
        private static CandidateElement Candidate(string family, string type, string category = "OST_GenericModel",
            Dictionary<string, string>? parameters = null) =>
            new(new ElementRef("uid-" + family + type, 1), category, category, family, type,
                parameters ?? new Dictionary<string, string>(), null, null, null, null, null, null, null);

        /// <summary>
        /// The first three rows carry the BWIC wording in the family or the type name and are
        /// found. A name run together without a space is refused, and so are legend and superseded
        /// families, even though they begin like a BWIC opening.
        /// </summary>
        [Theory]
        [InlineData("BWIC Opening - Rectangular", "600x300", true)]
        [InlineData("Generic Void", "BWIC_Round", true)]
        [InlineData("Builders Work Hole", "Type 1", true)]
        [InlineData("Door-Single", "900x2100", false)]
        [InlineData("BWICOpening", "600x300", false)]
        [InlineData("BWIC Opening - Legend", "600x300", false)]
        [InlineData("BWIC Opening - SUPERSEDED", "600x300", false)]
        public void The_default_rules_find_openings_named_as_BWIC_and_nothing_else(string family, string type, bool found)
        {
            // Each row gets a fresh detector built from the defaults, so no row can affect
            // another.
            var detector = new BwicOpeningDetector(BwicDetectionSettings.CreateDefault());

            Assert.Equal(found, detector.Classify(Candidate(family, type)).IsOpening);
        }

        [Fact]
        public void The_default_rules_find_a_ticked_BWIC_parameter_but_only_in_the_opening_categories()
        {
            var detector = new BwicOpeningDetector(BwicDetectionSettings.CreateDefault());
            // "Yes" in the BWIC Opening parameter must count as ticked, and "No" in the same
            // parameter must not.
            var ticked = new Dictionary<string, string> { ["BWIC Opening"] = "Yes" };

            Assert.True(detector.Classify(Candidate("Sleeve", "150", parameters: ticked)).IsOpening);
            Assert.False(detector.Classify(Candidate("Sleeve", "150",
                parameters: new Dictionary<string, string> { ["BWIC Opening"] = "No" })).IsOpening);
            // A pipe-category element is refused even with BWIC in its family name, because the
            // category keeps it out whatever it is called.
            Assert.False(detector.Classify(Candidate("BWIC Pipe", "150", "OST_PipeCurves")).IsOpening);
        }

        [Fact]
        public void The_default_rules_read_a_material_from_its_own_word_not_from_inside_another()
        {
            var classifier = new ServiceClassifier(ServiceClassificationSettings.CreateDefault());
            // The only material name given is "Steel frame", so the default rules must pick out
            // the standalone word and return Steel.
            var pipe = new MepCandidate(new ElementRef("uid-pipe", 1), "OST_PipeCurves", "Pipes", "Pipe Types", "Standard",
                default, ServiceType.Pipe, ServiceFormFactor.Circular, Length.FromMillimetres(54), null, null,
                null, new[] { "Steel frame" }, null, null, null, null, null, null);

            Assert.Equal(ServiceMaterial.Steel, classifier.Classify(pipe).Material);
        }

        [Fact]
        public void A_fresh_project_writes_nothing_back_and_accepts_nothing_below_the_ruleset()
        {
            // A fresh project has write-back switched off and does not accept lower-confidence
            // values.
            ParameterWriteSettings writing = ParameterWriteSettings.CreateDefault();
            AssessmentSettings assessment = AssessmentSettings.CreateDefault();

            Assert.False(writing.Enabled);
            Assert.False(assessment.AcceptLowerConfidence);
            // Every field is still declared, once, so the shared parameter file is complete.
            Assert.Equal(Enum.GetValues<ComplianceField>().Length, SharedParameterFileWriter.Names(writing).Distinct(StringComparer.OrdinalIgnoreCase).Count());

            // Given null, the policy built from the default assessment settings must impose
            // neither an approved-only restriction nor a minimum evidence basis.
            AssessmentPolicy policy = assessment.ApplyTo(null);
            Assert.False(policy.RestrictToApprovedOnly);
            Assert.Null(policy.MinimumEvidenceBasis);
        }

        [Fact]
        public void A_saved_file_reads_back_as_written_and_a_missing_property_takes_the_default()
        {
            // Two fields are moved off their defaults so the round trip proves the file carries
            // the values, not just that defaults come back.
            var written = IntersectionSettings.CreateDefault();
            written.IncludeLinkedModels = false;
            written.ServiceCategories = new List<string> { "OST_PipeCurves" };

            // With camel case and WriteIndented the text holds "includeLinkedModels": false, with
            // a space after the colon, which the Contains check relies on.
            string json = JsonSerializer.Serialize(written, StoreOptions);
            var read = JsonSerializer.Deserialize<IntersectionSettings>(json, StoreOptions)!;

            Assert.Contains("\"includeLinkedModels\": false", json);
            Assert.False(read.IncludeLinkedModels);
            Assert.Equal(new[] { "OST_PipeCurves" }, read.ServiceCategories);

            // Only two properties are given, and "Medium" is read through the string enum
            // converter. The approved manufacturer list must still come back non-null, and the
            // result must validate.
            var sparse = JsonSerializer.Deserialize<AssessmentSettings>(
                "{ \"acceptLowerConfidence\": true, \"acceptedConfidence\": \"Medium\" }", StoreOptions)!;
            Assert.Equal(ParseConfidence.Medium, sparse.AcceptedConfidence);
            Assert.NotNull(sparse.ApprovedManufacturerIds);
            Assert.Empty(sparse.Validate());

            // A file naming only slotAspectRatio must still yield as many detection rules as
            // CreateDefault provides, so deserialising on its own has to populate the rule list.
            var detection = JsonSerializer.Deserialize<BwicDetectionSettings>("{ \"slotAspectRatio\": 4 }", StoreOptions)!;
            Assert.Equal(BwicDetectionSettings.CreateDefault().Rules.Count, detection.Rules.Count);
        }
    }

    /// <summary>What a saved file may not say, because a scan or a save would go wrong on it.</summary>
    public class Refusals
    {
        [Fact]
        public void Detection_refuses_a_broken_pattern_a_repeated_rule_id_and_a_slot_ratio_of_one()
        {
            var settings = BwicDetectionSettings.CreateDefault();
            // One fault of each kind is added: a rule reusing the id of a default rule, an exclude
            // pattern that does not parse as a regular expression, and a slot ratio of 1.
            settings.Rules.Add(new DetectionRule { Id = "BWIC-FAMILY-NAME" });
            settings.ExcludeNamePatterns.Add("(unclosed");
            settings.SlotAspectRatio = 1;

            IReadOnlyList<string> problems = settings.Validate();

            // Exactly three problems: each fault is reported once, and the added rule, with only
            // an Id set, raises nothing further.
            Assert.Equal(3, problems.Count);
            Assert.Contains(problems, p => p.Contains("used more than once"));
            Assert.Contains(problems, p => p.Contains("(unclosed"));
            Assert.Contains(problems, p => p.Contains("slot aspect ratio"));
        }

        [Fact]
        public void Detection_refuses_a_parameter_comparison_with_nothing_to_compare()
        {
            var settings = BwicDetectionSettings.CreateDefault();
            // An Equals comparison with no value to compare; being the single problem shows the
            // rest of the default rule still validates.
            settings.Rules[0].Parameter = new ParameterCondition { Name = "Mark", Operator = ParameterOperator.Equals };

            Assert.Single(settings.Validate());
        }

        [Fact]
        public void Intersection_refuses_no_service_category_and_a_negative_margin()
        {
            var settings = IntersectionSettings.CreateDefault();
            // A whitespace-only name counts as no service category, and a margin of -5 mm is
            // refused; each gives one problem.
            settings.ServiceCategories = new List<string> { " " };
            settings.BroadPhaseMarginMillimetres = -5;

            Assert.Equal(2, settings.Validate().Count);
        }

        [Fact]
        public void Write_back_refuses_one_parameter_mapped_twice_however_it_is_spelt()
        {
            var settings = ParameterWriteSettings.CreateDefault();
            // " bwic status " is expected to clash with a default mapping's parameter once trimmed
            // and compared without case, and the second added row has an empty name, which gives
            // two problems.
            settings.Mappings.Add(new ParameterWriteMapping { Field = ComplianceField.Reason, ParameterName = " bwic status " });
            settings.Mappings.Add(new ParameterWriteMapping { Field = ComplianceField.Reason, ParameterName = "" });

            Assert.Equal(2, settings.Validate().Count);

            // A mapping switched off neither clashes nor is declared.
            settings.Mappings.RemoveAt(settings.Mappings.Count - 1);
            // With the disabled row out of the clash check and out of Active(), nothing is left to
            // refuse.
            settings.Mappings[^1].Enabled = false;
            Assert.Empty(settings.Validate());
            Assert.DoesNotContain(settings.Active(), m => m.ParameterName == " bwic status ");
        }

        [Fact]
        public void Assessment_refuses_to_accept_values_that_were_never_read()
        {
            var settings = AssessmentSettings.CreateDefault();
            settings.AcceptLowerConfidence = true;
            // Accepting values whose parsing failed is one problem even though the accept switch
            // itself is on.
            settings.AcceptedConfidence = ParseConfidence.Failed;

            Assert.Single(settings.Validate());
        }

        [Fact]
        public void Parameter_mappings_refuse_no_fire_rating_parameter_and_a_host_rule_that_says_nothing()
        {
            var settings = ParameterMappingSettings.CreateDefault();
            // With no fire rating parameter left there is nothing to read ratings from, and a host
            // rule with only Contains set gives no result, so there are two problems.
            settings.FireRatingParameters.Clear();
            settings.HostConstructionRules.Add(new HostConstructionRule { Contains = "Brick" });

            Assert.Equal(2, settings.Validate().Count);
        }

        [Fact]
        public void Package_rows_naming_no_opening_are_dropped_and_an_opening_keeps_one_package()
        {
            var settings = PackageMappingSettings.CreateDefault();
            // Worked sequence: one row with an empty OpeningId, then two assignments to uid-1. The
            // second Assign replaces the first and trims "Mechanical ", so DropUnusableRows
            // removes only the empty-id row and returns 1.
            settings.Assignments.Add(new PackageAssignment { OpeningId = "", Package = "Mechanical" });
            settings.Assign("uid-1", "Electrical", "BWIC", "600x300");
            settings.Assign("uid-1", "Mechanical ", "BWIC", "600x300");

            Assert.Equal(1, settings.DropUnusableRows());
            Assert.Equal("Mechanical", settings.PackageFor("uid-1"));
            // An opening with no row reads back as an empty string.
            Assert.Equal(string.Empty, settings.PackageFor("uid-2"));
            Assert.Equal(new[] { "Mechanical" }, settings.KnownPackages());
            Assert.Empty(settings.Validate());

            // A second row for uid-1 added directly, bypassing Assign, is the one duplicate
            // Validate reports. Remove returns true, then false, so its single call took out both
            // rows for that id.
            settings.Assignments.Add(new PackageAssignment { OpeningId = "uid-1", Package = "Plumbing" });
            Assert.Single(settings.Validate());
            Assert.True(settings.Remove("uid-1"));
            Assert.False(settings.Remove("uid-1"));
        }
    }

    /// <summary>How Map Materials records what a name means.</summary>
    public class MaterialMappings
    {
        [Fact]
        public void A_service_name_is_mapped_exactly_ahead_of_the_built_in_rules_and_only_once()
        {
            var classification = ServiceClassificationSettings.CreateDefault();

            // "acme 110 " matches the first name once trimmed and compared without case, so
            // nothing changes. A different material for the same name revises that mapping in
            // place instead of adding another.
            var first = MaterialMapping.MapService(classification, "Acme 110", ServiceMaterial.Pvc, ServiceType.Pipe);
            var again = MaterialMapping.MapService(classification, "acme 110 ", ServiceMaterial.Pvc, ServiceType.Pipe);
            var changed = MaterialMapping.MapService(classification, "Acme 110", ServiceMaterial.Abs, ServiceType.Pipe);

            Assert.Equal(MaterialMapping.Outcome.Added, first.Outcome);
            Assert.Equal(MaterialMapping.Outcome.Unchanged, again.Outcome);
            Assert.Equal(MaterialMapping.Outcome.Reviewed, changed.Outcome);

            // The mapping sits at Rules[0], ahead of the built-in rules. For a pipe it is limited
            // to the pipe category and uses one exact Equals condition on the name.
            ClassificationRule mapping = classification.Rules[0];
            Assert.Equal(ServiceMaterial.Abs, mapping.Material);
            Assert.Contains("OST_PipeCurves", mapping.Categories);
            Assert.DoesNotContain("OST_DuctCurves", mapping.Categories);
            ClassificationCondition condition = Assert.Single(mapping.AnyOf);
            Assert.Equal(ClassificationOperator.Equals, condition.Operator);
            // A single map- rule shows the three answers produced one rule between them.
            Assert.Single(classification.Rules, r => r.Id.StartsWith("map-", StringComparison.Ordinal));
            Assert.Empty(classification.Validate());
        }

        [Fact]
        public void Ruling_a_name_out_takes_back_its_mapping_and_forgetting_clears_both()
        {
            var classification = ServiceClassificationSettings.CreateDefault();
            // Mapping without a service type passes null for it.
            MaterialMapping.MapService(classification, "Off White", ServiceMaterial.Pvc, null);

            // Ruling the name out removes its map- rule and adds one ignore entry, limited to the
            // categories given. Covers ignores case but stays within those categories.
            var ignored = MaterialMapping.IgnoreService(classification, "Off White", new[] { "OST_Conduit" });

            Assert.Equal(MaterialMapping.Outcome.Recorded, ignored.Outcome);
            Assert.DoesNotContain(classification.Rules, r => r.Id.StartsWith("map-", StringComparison.Ordinal));
            IgnoredMaterialName entry = Assert.Single(classification.MaterialNamesToIgnore);
            Assert.True(entry.Covers("off white", "OST_Conduit"));
            Assert.False(entry.Covers("off white", "OST_PipeCurves"));

            // Forgetting ignores case, and reports Reviewed when it cleared something and
            // Unchanged when there was nothing left to clear.
            Assert.Equal(MaterialMapping.Outcome.Reviewed, MaterialMapping.ForgetService(classification, "OFF WHITE").Outcome);
            Assert.Empty(classification.MaterialNamesToIgnore);
            Assert.Equal(MaterialMapping.Outcome.Unchanged, MaterialMapping.ForgetService(classification, "Off White").Outcome);
        }

        [Fact]
        public void Answers_with_nothing_to_record_are_refused()
        {
            var classification = ServiceClassificationSettings.CreateDefault();
            var mappings = ParameterMappingSettings.CreateDefault();

            // A blank name, an Unknown material and an Unknown host family give nothing to record,
            // and the refused host answer leaves the host rule list empty.
            Assert.Equal(MaterialMapping.Outcome.Refused, MaterialMapping.MapService(classification, " ", ServiceMaterial.Pvc, null).Outcome);
            Assert.Equal(MaterialMapping.Outcome.Refused, MaterialMapping.MapService(classification, "X", ServiceMaterial.Unknown, null).Outcome);
            Assert.Equal(MaterialMapping.Outcome.Refused, MaterialMapping.MapHost(mappings, "Brick", HostMaterialFamily.Unknown).Outcome);
            Assert.Empty(mappings.HostConstructionRules);
        }

        [Fact]
        public void Older_substring_mappings_are_upgraded_to_exact_and_built_in_rules_are_not_touched()
        {
            var classification = ServiceClassificationSettings.CreateDefault();
            // A map- rule in the older form, matching by Contains, is placed first by hand.
            classification.Rules.Insert(0, new ClassificationRule
            {
                Id = "map-acme",
                Material = ServiceMaterial.Copper,
                AnyOf = { new ClassificationCondition { Field = ClassificationField.MaterialName, Operator = ClassificationOperator.Contains, Value = "Acme" } },
            });

            // Modernise returns one line per rule it rewrote, formatted as 'name' (id).
            IReadOnlyList<string> upgraded = MaterialMapping.Modernise(classification);

            Assert.Equal(new[] { "'Acme' (map-acme)" }, upgraded);
            Assert.Equal(ClassificationOperator.Equals, classification.Rules[0].AnyOf[0].Operator);
            // Built-in rules may still use Contains, since only map- rules are rewritten; a second
            // run changes nothing.
            Assert.Contains(classification.Rules, r => r.AnyOf.Any(c => c.Operator == ClassificationOperator.Contains));
            Assert.Empty(MaterialMapping.Modernise(classification));
        }

        [Fact]
        public void A_host_name_is_read_before_a_shorter_name_it_contains_and_only_where_it_appears()
        {
            var mappings = ParameterMappingSettings.CreateDefault();
            // "Brick" is recorded first, then "Brick Common", which contains it.
            MaterialMapping.MapHost(mappings, "Brick", HostMaterialFamily.Masonry);

            var added = MaterialMapping.MapHost(mappings, "Brick Common", HostMaterialFamily.ClayBrickwork);

            Assert.Equal(MaterialMapping.Outcome.Added, added.Outcome);
            // The longer name goes ahead of the shorter one, so "Brick Common" is read as clay
            // brickwork before the plain "Brick" rule can claim it.
            Assert.Equal(new[] { "Brick Common", "Brick" }, mappings.HostConstructionRules.Select(r => r.Contains));
            // Matching ignores case and finds the name inside a longer multi-line string, but not
            // where only "Brick" appears.
            Assert.True(mappings.HostConstructionRules[0].Matches(HostKind.Wall, "BRICK COMMON \n 102mm"));
            Assert.False(mappings.HostConstructionRules[0].Matches(HostKind.Wall, "Blockwork \n Brick"));
            Assert.Empty(mappings.Validate());
        }
    }

    /// <summary>What the scan-scope check warns about before anything is read.</summary>
    public class ScanScopePolicyDecisions
    {
        /// <summary>
        /// One category with 10 elements in the model and 4 in the view, the given links, and three
        /// openings. o-1 is in the view and in the ticked category, o-2 is outside the view, and
        /// o-3 is in the view but in OST_Windows. A caveat is supplied only when the view cannot be
        /// scanned.
        /// </summary>
        private static ScanScopeOffer Offer(bool viewScannable, params ScanLinkOffer[] links) =>
            new("Level 1", viewScannable, viewScannable ? null : "A schedule cannot be scanned.",
                new[] { new ScanCategoryOffer("OST_GenericModel", "Generic Models", 10, 4) },
                links,
                new[]
                {
                    new ScanOpeningOffer("o-1", "BWIC", "600x300", "Level 1", "OST_GenericModel", true),
                    new ScanOpeningOffer("o-2", "BWIC", "600x300", "Level 2", "OST_GenericModel", false),
                    new ScanOpeningOffer("o-3", "BWIC", "600x300", "Level 1", "OST_Windows", true),
                });

        /// <summary>
        /// Every scope ticks OST_GenericModel as its only opening category; a scope with no sources
        /// counts as unconfigured.
        /// </summary>
        private static ScanScopeSettings Scope(ScanCoverage coverage, params ScanSourceScope[] sources)
        {
            var scope = new ScanScopeSettings { Coverage = coverage };
            scope.Sources.AddRange(sources);
            scope.OpeningCategories.Add("OST_GenericModel");
            return scope;
        }

        /// <summary>
        /// Keeps only the kind of each warning, in the order Inspect returns them, which the
        /// sequence assertions depend on.
        /// </summary>
        private static IEnumerable<ScanScopeConcern> Concerns(ScanScopeOffer offer, ScanScopeSettings scope) =>
            ScanScopePolicy.Inspect(offer, scope).Select(w => w.Concern);

        [Theory]
        [InlineData(ScanCoverage.ActiveView, true)]
        [InlineData(ScanCoverage.WholeModel, false)]
        public void An_unscannable_view_is_warned_about_only_when_the_scan_covers_the_active_view(ScanCoverage coverage, bool warned)
        {
            // The view is offered as not scannable, with its caveat.
            var concerns = Concerns(Offer(viewScannable: false), Scope(coverage));

            Assert.Equal(warned, concerns.Contains(ScanScopeConcern.ViewNotScannable));
        }

        [Theory]
        [InlineData(ScanCoverage.ActiveView, true)]
        [InlineData(ScanCoverage.WholeModel, false)]
        public void A_link_hidden_in_the_view_is_warned_about_only_when_the_scan_covers_the_active_view(ScanCoverage coverage, bool warned)
        {
            // The link is offered as loaded but hidden in this view, with the reason text.
            var offer = Offer(true, new ScanLinkOffer("arch", "Architecture", true, false, "Hidden in this view."));
            var scope = Scope(coverage,
                new ScanSourceScope(null, "This model", ScanPurpose.Services),
                new ScanSourceScope("arch", "Architecture", ScanPurpose.Hosts));

            Assert.Equal(warned, Concerns(offer, scope).Contains(ScanScopeConcern.LinkHiddenInView));
        }

        [Fact]
        public void A_scope_with_no_host_source_is_severe_and_an_unconfigured_one_is_not_warned_at_all()
        {
            var servicesOnly = Scope(ScanCoverage.WholeModel, new ScanSourceScope(null, "This model", ScanPurpose.Services));
            // Services read only from this model leave nothing to read hosts from, and that
            // warning alone is severe. A scope with no sources raises no warning of any kind.
            var warnings = ScanScopePolicy.Inspect(Offer(true), servicesOnly);

            Assert.Equal(new[] { ScanScopeConcern.NoHostSource }, warnings.Select(w => w.Concern));
            Assert.True(ScanScopePolicy.IsSevere(warnings));
            Assert.Empty(ScanScopePolicy.Inspect(Offer(true), Scope(ScanCoverage.WholeModel)));
        }

        [Fact]
        public void A_chosen_link_that_is_gone_or_unloaded_is_named()
        {
            var offer = Offer(true, new ScanLinkOffer("mep", "Services", false, true, null));
            var scope = Scope(ScanCoverage.WholeModel,
                new ScanSourceScope(null, "This model", ScanPurpose.Both),
                new ScanSourceScope("mep", "Services", ScanPurpose.Services),
                new ScanSourceScope("struct", "Structure", ScanPurpose.Hosts));

            // mep is offered but not loaded, and struct is chosen but not offered at all.
            // SourceMissing is reported first even though struct is listed after mep, so warnings
            // do not follow the order of the sources.
            Assert.Equal(new[] { ScanScopeConcern.SourceMissing, ScanScopeConcern.LinkNotLoaded }, Concerns(offer, scope));
        }

        [Theory]
        [InlineData(ScanCoverage.ActiveView, 1)]
        [InlineData(ScanCoverage.WholeModel, 2)]
        public void Chosen_openings_count_only_where_the_coverage_reaches_and_the_category_is_ticked(ScanCoverage coverage, int expected)
        {
            var scope = Scope(coverage);
            // o-1 counts under both coverages, o-2 only under the whole model, o-3 never because
            // OST_Windows is not ticked, and o-gone is not in the offer: 1 and 2.
            scope.OpeningKeys.AddRange(new[] { "o-1", "o-2", "o-3", "o-gone" });

            Assert.Equal(expected, ScanScopePolicy.CandidateCount(Offer(true), scope));
        }

        [Theory]
        [InlineData(ScanCoverage.ActiveView, 4)]
        [InlineData(ScanCoverage.WholeModel, 10)]
        public void Without_chosen_openings_the_ticked_categories_are_counted_under_the_coverage(ScanCoverage coverage, int expected)
        {
            // With no opening keys, the ticked category's totals are used: 4 in the view, or 10 in
            // the whole model.
            Assert.Equal(expected, ScanScopePolicy.CandidateCount(Offer(true), Scope(coverage)));
        }
    }
}
