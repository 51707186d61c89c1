/*
 * Loads the shipped ruleset and advice files from the test output folder and checks the rules
 * engine end to end against them. The first test runs three openings, built by Opening, through
 * ComplianceAssessmentRun against the one approved system from CopperPipeSystem. The other tests
 * write rewritten copies of the shipped ruleset into fresh temporary folders, each from Folder,
 * and read them through a new JsonRulesetProvider. Every folder is recorded in _folders so that
 * Dispose can delete it after the test.
 */
using System.Text.Json.Nodes;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Rules.Advice;
using BWICCompliance.Rules.Matching;
using BWICCompliance.Rules.Serialisation;
using Xunit;

namespace BWICCompliance.Tests;

/// <summary>
/// The rules engine as the add-in ships it: the ruleset and advice copied beside the add-in, read
/// through <see cref="JsonRulesetProvider"/> and <see cref="AdviceCatalogue"/>, and openings
/// assessed by the real engine against a verified tested system.
/// </summary>
public class RulesEngineTests : IDisposable
{
    /// <summary>
    /// Holds every temporary folder made by Folder in this instance so that Dispose can remove them
    /// all.
    /// </summary>
    private readonly List<string> _folders = new();

    /// <summary>
    /// AppContext.BaseDirectory is the test output directory, so these paths reach the files copied
    /// beside the test assembly.
    /// </summary>
    private static readonly string RulesetFolder = Path.Combine(AppContext.BaseDirectory, "rulesets");
    private static readonly string ShippedRuleset = Path.Combine(RulesetFolder, "bwic-default.json");

    [Fact]
    public void One_run_matches_the_covered_opening_and_says_why_the_others_are_not()
    {
        var ruleset = new JsonRulesetProvider(RulesetFolder, new SilentLogger()).Get("bwic-default");
        var advice = AdviceCatalogue.FromDirectory(Path.Combine(AppContext.BaseDirectory, "advice"), out var problem);
        Assert.Null(problem);

        // The three openings differ only in pipe size and host rating: 28 mm is inside the
        // system's 15 to 54 mm pipe range, 80 mm is outside it, and the third has no fire rating
        // on its wall.
        var run = new ComplianceAssessmentRun(new ComplianceRuleEngine(), new RouteToComplianceEngine(advice), new SilentLogger())
            .Run(new[] { Opening("covered", 28), Opening("oversized", 80), Opening("unrated", 28, hostRating: null) },
                new[] { CopperPipeSystem() }, ruleset);

        var covered = run.Assessments[0];
        Assert.Equal(ComplianceStatus.Compliant, covered.Result.Status);
        // Best is null-conditional because an opening with no matching system has no best match.
        Assert.Equal("SYS-1", covered.Match.Best?.System.Id);
        Assert.Empty(covered.Advice.Causes);

        var oversized = run.Assessments[1];
        Assert.Equal(ComplianceStatus.NonCompliant, oversized.Result.Status);
        Assert.Equal(FailureCauses.ServiceSizeOutOfRange, oversized.Result.ReasonCode);
        Assert.Equal(FailureCauses.ServiceSizeOutOfRange, Assert.Single(oversized.Advice.Causes).Code);
        Assert.Contains(oversized.Advice.Actions, a => a.ActionCode == "CHOOSE_SYSTEM_FOR_SERVICE_SIZE");

        var unrated = run.Assessments[2];
        Assert.Equal(ComplianceStatus.ReviewRequired, unrated.Result.Status);
        Assert.Equal(FailureCauses.ModelDataMissing, unrated.Result.ReasonCode);
        Assert.Contains("host.fireRating", unrated.Result.Reason);
        Assert.Contains(unrated.Advice.Actions, a => a.ActionCode == "STATE_MISSING_MODEL_DATA");

        // Each opening lands in exactly one bucket: the covered one counts as matched, the
        // oversized one as outside scope and the unrated one as needing review.
        Assert.Equal((1, 1, 1), (run.Matched, run.OutsideScope, run.ReviewRequired));
    }

    [Fact]
    public void The_shipped_advice_has_an_action_for_every_cause_the_engine_raises()
    {
        var advice = AdviceCatalogue.FromDirectory(Path.Combine(AppContext.BaseDirectory, "advice"), out var problem);

        Assert.Null(problem);
        // Fails if any cause in FailureCauses.All has an empty action list in the shipped advice.
        Assert.DoesNotContain(FailureCauses.All, cause => advice.For(cause).Count == 0);
    }

    [Fact]
    public void A_derived_ruleset_that_loosens_its_parent_is_refused_with_its_own_child_and_one_that_tightens_it_loads()
    {
        var folder = Folder();
        // The parent has to sit in the same folder, because the derived files extend it by id and
        // version.
        File.Copy(ShippedRuleset, Path.Combine(folder, "bwic-default.json"));
        // Both sort ahead of their parent, so the refusal cannot come from the order files are read in.
        File.WriteAllText(Path.Combine(folder, "a-looser.json"), Derived("looser", toleranceMm: 5));
        // The tolerance is 0.2 mm here against 5 mm in the looser file, so only the strictness
        // relative to the parent decides which of the two is refused.
        File.WriteAllText(Path.Combine(folder, "a-stricter.json"), Derived("stricter", toleranceMm: 0.2));
        // This one sorts ahead of the looser ruleset it extends, and goes with it.
        var child = JsonNode.Parse(Derived("child", toleranceMm: 5))!;
        // Derived keeps the shipped version field, so the looser ruleset is referred to by the
        // same version that Derived gives its parent.
        child["extends"] = "looser@1.0.0";
        File.WriteAllText(Path.Combine(folder, "0-child.json"), child.ToJsonString());

        var provider = new JsonRulesetProvider(folder, new SilentLogger());

        // List reports invalid rulesets as well, and each is picked out by the file name it came
        // from.
        var looser = provider.List().Single(d => d.Source == "a-looser.json");
        Assert.False(looser.IsValid);
        Assert.Contains("loosens", looser.Problem);
        Assert.Throws<InvalidOperationException>(() => provider.Get("looser"));
        Assert.Equal("stricter", provider.Get("stricter").RulesetId);
        // The child's tolerance equals the looser parent's, so its refusal can only come from the
        // parent being refused.
        Assert.False(provider.List().Single(d => d.Source == "0-child.json").IsValid);
        Assert.Throws<InvalidOperationException>(() => provider.Get("child"));
    }

    [Fact]
    public void The_hash_does_not_depend_on_how_the_file_orders_what_it_states()
    {
        var shipped = new JsonRulesetProvider(RulesetFolder, new SilentLogger());
        var hash = shipped.HashOf(shipped.Get("bwic-default"));

        var reordered = Folder();
        // The rewritten file states the same content in a different key and requiredData order, so
        // both providers should yield the same hash.
        File.WriteAllText(Path.Combine(reordered, "bwic-default.json"), Reordered(JsonNode.Parse(File.ReadAllText(ShippedRuleset))!)!.ToJsonString());
        var same = new JsonRulesetProvider(reordered, new SilentLogger());

        // A criterion that treats missing data differently is a different standard.
        var changed = Folder();
        var edited = JsonNode.Parse(File.ReadAllText(ShippedRuleset))!;
        // Only the first criterion's onMissing value changes; everything else is byte-for-byte the
        // shipped content.
        edited["criteria"]![0]!["onMissing"] = "FAIL";
        File.WriteAllText(Path.Combine(changed, "bwic-default.json"), edited.ToJsonString());
        var other = new JsonRulesetProvider(changed, new SilentLogger());

        Assert.Equal(hash, same.HashOf(same.Get("bwic-default")));
        Assert.NotEqual(hash, other.HashOf(other.Get("bwic-default")));
    }

    // ---- the shipped ruleset, rewritten ----

    /// <summary>A ruleset extending the shipped one with its own length tolerance and nothing else changed.</summary>
    private static string Derived(string id, double toleranceMm)
    {
        var derived = JsonNode.Parse(File.ReadAllText(ShippedRuleset))!;
        derived["rulesetId"] = id;
        derived["extends"] = "bwic-default@1.0.0";
        // Replaces the whole settings object, so the derived file states only the length tolerance
        // among its settings.
        derived["settings"] = new JsonObject { ["lengthToleranceMm"] = toleranceMm };
        return derived.ToJsonString();
    }

    /// <summary>
    /// The same content with every object's keys written in reverse and the required data listed in
    /// reverse. The criteria keep their order, which the hasher counts as part of the standard.
    /// </summary>
    private static JsonNode? Reordered(JsonNode? node, string? name = null) => node switch
    {
        JsonObject o => new JsonObject(o.Reverse().Select(p => KeyValuePair.Create(p.Key, Reordered(p.Value, p.Key))).ToList()),
        JsonArray a => new JsonArray((name == "requiredData" ? a.Reverse() : a).Select(e => Reordered(e)).ToArray()),
        _ => node?.DeepClone(),
    };

    private string Folder()
    {
        // CreateTempSubdirectory makes a new, uniquely named folder under the system temp
        // directory, so tests never share files.
        var folder = Directory.CreateTempSubdirectory("bwic-rules-").FullName;
        _folders.Add(folder);
        return folder;
    }

    public void Dispose()
    {
        // xUnit builds a new instance for each test and disposes it afterwards, so each test's
        // folders are deleted once it finishes.
        foreach (var folder in _folders) Directory.Delete(folder, recursive: true);
    }

    // ---- a model and a library ----

    /// <summary>A circular opening of 100 mm in a rated blockwork wall, with one uninsulated copper pipe through it.</summary>
    private static OpeningConfiguration Opening(string id, double pipeMm, string? hostRating = "EI 120")
    {
        // The opening's 100 mm diameter is the figure the annular gap below is worked out from.
        var opening = new BwicOpening(new ElementRef(id, 1), id, "BWIC opening", "Round", OpeningShape.Circular,
            DetectionSource.Rule, null, null, null, Length.FromMillimetres(100), null,
            ValueProvenance.FromInstanceParameter("Diameter"), null, null, null, null, null, null, null);
        // A null hostRating leaves the wall without a fire rating; that is how the unrated case
        // reaches ModelDataMissing naming host.fireRating.
        var host = new HostConstruction(new ElementRef("wall-" + id, 2), HostKind.Wall, "Blockwork 200",
            HostResolutionMethod.RevitHost, HostMaterialFamily.Masonry, ValueProvenance.FromBuiltInParameter("structural material"),
            Length.FromMillimetres(200), ValueProvenance.FromBuiltInParameter("width"),
            hostRating == null ? null : FireRatingParser.Parse(hostRating), Trilean.False);
        // The pipe is classified with exact confidence and has no insulation, so its match turns
        // on size and host alone.
        var pipe = new PenetratingService(new ElementRef("pipe-" + id, 3),
            new ServiceClassificationResult(ServiceType.Pipe, ParseConfidence.Exact, ServiceMaterial.Copper, ParseConfidence.Exact,
                ServiceFormFactor.Circular, null, null, null, null, null, null),
            Length.FromMillimetres(pipeMm), null, null,
            new InsulationSpec(InsulationKind.None, null, null, InsulationContinuity.NotApplicable,
                ValueProvenance.FromBuiltInParameter("insulation"), false));
        var through = new Penetration(id, pipe, IntersectionOutcome.ConfirmedThrough, null, Trilean.True, null, null, Trilean.True);
        // The gap on each side is half the clearance: for a 28 mm pipe, (100 - 28) / 2 = 36 mm,
        // and for 80 mm it is 10 mm.
        var gap = Length.FromMillimetres((100 - pipeMm) / 2);
        return new OpeningConfiguration(opening, host, new[] { through }, gap, gap, null,
            ValueProvenance.MeasuredFromGeometry("annular gap"), null, null, null, null, null, null, null, null);
    }

    /// <summary>A verified, approved system: copper pipes of 15 to 54 mm in masonry walls, EI 120, citing one test report (also ExportTests' library).</summary>
    internal static TestedSystem CopperPipeSystem()
    {
        // Build is a local function so the same system can be built twice, first without a
        // verification record and then with one.
        TestedSystem Build(VerificationRecord? verification) => new(
            "SYS-1", "MFR-1", "Sealant for copper pipes", EvidenceBasis.Tested, LifecycleState.Verified, 1,
            "TR-001", "EI 120", DataProvenance.Manual, "Reviewer", null,
            new[] { new HostSpec("H1", HostKind.Wall, HostMaterialFamily.Masonry, RigidityClass.Rigid, BoundedSpec.Create(100, null), "EI 120", null) },
            new[]
            {
                new ServiceSpec("S1", ServiceType.Pipe, ServiceMaterial.Copper, ServiceFormFactor.Circular,
                    BoundedSpec.Create(15, 54), BoundedSpec.Unbounded, BoundedSpec.Unbounded, BoundedSpec.Unbounded, 1,
                    new[] { new InsulationSpecRule("I1", InsulationRequirement.Permitted, InsulationKind.MineralWool, BoundedSpec.Unbounded,
                        InsulationContinuity.ContinuousThroughOpening, null) },
                    null, null, BoundedSpec.Unbounded),
            },
            new OpeningSpec(OpeningShape.Circular, BoundedSpec.Unbounded, BoundedSpec.Unbounded, BoundedSpec.UpTo(150),
                BoundedSpec.Create(0, 40), null, null),
            null,
            new[] { new EvidenceDocument("D1", "Test report", EvidenceDocumentType.TestReport, "TR-001", "A", null, "Test house",
                null, null, null, null, null, null, false) },
            verification, LibraryScope.Global, null, null, false, null);

        // The hash is taken from the unverified build, and the approval record below carries it,
        // so the record refers to the content it approves.
        var hash = TestedSystemHash.Compute(Build(null));
        return Build(new VerificationRecord("V1", "reviewer", VerificationDecision.Approved, DateTimeOffset.UnixEpoch, hash, null));
    }

    /// <summary>
    /// Discards every message, and ForScope returns the same instance so that scoped loggers stay
    /// silent too.
    /// </summary>
    private sealed class SilentLogger : IAppLogger
    {
        public void Debug(string message) { }
        public void Info(string message) { }
        public void Warn(string message) { }
        public void Error(string message, Exception? exception = null) { }
        public IAppLogger ForScope(string scope) => this;
    }
}
