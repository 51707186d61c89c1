/*
 * Builds library records from small static builders and checks them against the validator, the
 * lifecycle rules and the content hash. Host, Service, Document and System return a complete draft
 * by default, and each test overrides one argument to break or vary one thing. Verified rebuilds a
 * record in the Verified state with an Approval that stores TestedSystemHash.Compute of that same
 * record, so an approval matches only the content it was made from. The builders share no state,
 * so the tests run independently.
 */
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Services;
using Xunit;

namespace BWICCompliance.Tests;

/// <summary>
/// The rules the tested-systems library rests on: what the validator refuses, which lifecycle
/// moves are allowed and that only a verified, approved record is matched, and that the content
/// hash follows the content and nothing else.
/// </summary>
public class LibraryModelTests
{
    /// <summary>The label every shipped demo record's name begins with.</summary>
    private const string DemoLabel = "DEMO DATA — NOT FOR CONSTRUCTION";

    /// <summary>
    /// The bound passed to BoundedSpec.Create is the host thickness; passing min 150 and max 100
    /// gives the inverted case in Defective.
    /// </summary>
    private static HostSpec Host(string id = "H1", double? min = 100, double? max = 150) =>
        new(id, HostKind.Wall, HostMaterialFamily.Masonry, RigidityClass.Rigid, BoundedSpec.Create(min, max),
            "EI 60", null);

    /// <summary>
    /// The diameter bound runs from 32 up to maxDiameter, so maxDiameter 20 inverts it (32 &gt;
    /// 20). The insulation rule's id comes from the service id, e.g. "S1-I1".
    /// </summary>
    private static ServiceSpec Service(string id = "S1", double? maxDiameter = 110) =>
        new(id, ServiceType.Pipe, ServiceMaterial.Pvc, ServiceFormFactor.Circular,
            BoundedSpec.Create(32, maxDiameter), BoundedSpec.Unbounded, BoundedSpec.Unbounded, BoundedSpec.Unbounded,
            1, new[] { new InsulationSpecRule(id + "-I1", InsulationRequirement.NotPermitted, null,
                BoundedSpec.Unbounded, InsulationContinuity.Unknown, null) },
            null, null, BoundedSpec.Unbounded);

    /// <summary>
    /// System cites this document by default, so a default record has evidence; only an explicit
    /// empty array takes it away.
    /// </summary>
    private static EvidenceDocument Document(string id = "E1") =>
        new(id, "Test report 123", EvidenceDocumentType.TestReport, "TR-123", "A", null, "Lab", null,
            null, 4, null, null, null, false);

    /// <summary>
    /// Every default is filled so that System() passes even strict validation, as the first test
    /// asserts. The opening fill of 0.6 is a fraction, which the "fill above 1" case breaks with
    /// 60.
    /// </summary>
    private static TestedSystem System(
        string id = "TS-1", string title = "Collar on PVC pipe", LifecycleState state = LifecycleState.Draft,
        IReadOnlyList<string>? products = null, IReadOnlyList<HostSpec>? hosts = null,
        IReadOnlyList<ServiceSpec>? services = null, OpeningSpec? opening = null,
        IReadOnlyList<EvidenceDocument>? evidence = null, VerificationRecord? verification = null,
        DateTimeOffset? validFrom = null, DateTimeOffset? validTo = null, string manufacturer = "MFR-1") =>
        new(id, manufacturer, title, EvidenceBasis.Tested, state, 1, "REF-1", null, DataProvenance.Manual, null,
            products ?? new[] { "P1", "P2" }, hosts ?? new[] { Host() }, services ?? new[] { Service() },
            opening ?? new OpeningSpec(OpeningShape.Circular, BoundedSpec.Unbounded, BoundedSpec.Unbounded,
                BoundedSpec.Create(50, 200), BoundedSpec.Unbounded, 0.6, null),
            new[] { new InstallationRequirement("R1", InstallationRequirementCategory.Fixing, "Fix with two screws.", true) },
            evidence ?? new[] { Document() }, verification, LibraryScope.Company, validFrom, validTo, false, null);

    /// <summary>
    /// The approval keeps the hash of the record it is given; any later change to that record's
    /// content makes the kept hash stale.
    /// </summary>
    private static VerificationRecord Approval(TestedSystem system) =>
        new("V1", "reviewer", VerificationDecision.Approved, DateTimeOffset.UnixEpoch, TestedSystemHash.Compute(system), null);

    /// <summary>The same record, verified with an approval of its current content.</summary>
    private static TestedSystem Verified(TestedSystem draft) =>
        new(draft.Id, draft.ManufacturerId, draft.Title, draft.EvidenceBasis, LifecycleState.Verified, draft.Revision,
            draft.SystemReference, draft.Classification, draft.DataProvenance, "Reviewer", draft.ProductIds,
            draft.HostSpecs, draft.ServiceSpecs, draft.OpeningSpec, draft.InstallationRequirements, draft.Evidence,
            Approval(draft), draft.Scope, draft.ValidFrom, draft.ValidTo, draft.IsMasterLock, draft.Notes);

    /// <summary>
    /// Only error-level problems refuse a record; warnings do not, as the missing-evidence test
    /// shows for a draft.
    /// </summary>
    private static bool Refused(TestedSystem system, bool strict = false) =>
        TestedSystemValidator.HasErrors(TestedSystemValidator.Validate(system, strict));

    // ---- TestedSystemValidator: what it refuses ----

    [Fact]
    public void A_complete_draft_passes_even_when_strict()
    {
        Assert.False(Refused(System(), strict: true));
    }

    /// <summary>
    /// Each row breaks exactly one rule on an otherwise complete record, so a row that passes shows
    /// that rule alone goes unchecked. The last row is refused only because a demo-labelled record
    /// sits in the Verified state.
    /// </summary>
    public static TheoryData<string, TestedSystem> Defective => new()
    {
        { "no title", System(title: " ") },
        { "no manufacturer", System(manufacturer: "") },
        { "inverted host thickness", System(hosts: new[] { Host(min: 150, max: 100) }) },
        { "inverted service diameter", System(services: new[] { Service(maxDiameter: 20) }) },
        { "fill above 1", System(opening: new OpeningSpec(OpeningShape.Circular, default, default, default, default, 60, null)) },
        { "product listed twice", System(products: new[] { "P1", "P1" }) },
        { "ends before it starts", System(validFrom: new DateTimeOffset(2024, 6, 1, 0, 0, 0, TimeSpan.Zero),
            validTo: new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero)) },
        { "verified demo record", System(title: DemoLabel + " — example", state: LifecycleState.Verified) },
    };

    [Theory]
    [MemberData(nameof(Defective))]
    public void Refuses_what_no_record_may_carry(string why, TestedSystem system)
    {
        // The row's label is passed as the message so a failure names the broken rule.
        Assert.True(Refused(system), why);
    }

    [Fact]
    public void Missing_evidence_hosts_or_services_warn_on_a_draft_and_refuse_a_review_or_a_direct_approval()
    {
        // Hosts, services and evidence are all empty, which gives the three problems counted
        // below.
        var gaps = System(hosts: Array.Empty<HostSpec>(), services: Array.Empty<ServiceSpec>(),
            evidence: Array.Empty<EvidenceDocument>());

        var draft = TestedSystemValidator.Validate(gaps, strictForApproval: false);
        var review = TestedSystemValidator.Validate(gaps, strictForApproval: true);

        // Without strict checking the three gaps are warnings only, so the draft is not refused.
        Assert.Equal(3, draft.Count(p => !p.IsError));
        Assert.False(TestedSystemValidator.HasErrors(draft));
        // With strictForApproval the same three gaps become errors.
        Assert.Equal(3, review.Count(p => p.IsError));

        // A draft that cites its evidence but states no host or service is not approved past the review either.
        Assert.False(LibraryActions.Evaluate(LibraryAction.Approve, System(hosts: Array.Empty<HostSpec>(), services: Array.Empty<ServiceSpec>())).IsAvailable);
        // The complete default draft may be approved, so the refusal just above comes from the
        // missing hosts and services alone.
        Assert.True(LibraryActions.Evaluate(LibraryAction.Approve, System()).IsAvailable);
    }

    // ---- TestedSystemLifecycle: the moves, and only Verified is matchable ----

    [Theory]
    [InlineData(LifecycleState.Draft, LifecycleState.PendingReview, true)]
    [InlineData(LifecycleState.Draft, LifecycleState.Verified, true)]
    [InlineData(LifecycleState.Draft, LifecycleState.Archived, false)]
    [InlineData(LifecycleState.PendingReview, LifecycleState.Rejected, true)]
    [InlineData(LifecycleState.PendingReview, LifecycleState.Draft, true)]
    [InlineData(LifecycleState.PendingReview, LifecycleState.Archived, false)]
    [InlineData(LifecycleState.Rejected, LifecycleState.Draft, true)]
    [InlineData(LifecycleState.Rejected, LifecycleState.Archived, true)]
    [InlineData(LifecycleState.Verified, LifecycleState.Archived, true)]
    [InlineData(LifecycleState.Verified, LifecycleState.Draft, false)]
    [InlineData(LifecycleState.Archived, LifecycleState.Draft, false)]
    [InlineData(LifecycleState.Verified, LifecycleState.Verified, false)]
    public void Transitions_follow_the_review_workflow(LifecycleState from, LifecycleState to, bool allowed)
    {
        // Per this table, a draft may go straight to Verified without review. Only Rejected and
        // Verified may be archived, Archived cannot return to Draft, and Verified to Verified is
        // refused.
        Assert.Equal(allowed, TestedSystemLifecycle.CanTransition(from, to));
    }

    [Fact]
    public void Only_a_verified_state_is_matchable()
    {
        // Enum.GetValues covers every member of LifecycleState, so any state in the enum is
        // checked here, not just the listed ones.
        var matchable = Enum.GetValues<LifecycleState>().Where(TestedSystemLifecycle.IsMatchable);

        Assert.Equal(new[] { LifecycleState.Verified }, matchable);
    }

    [Fact]
    public void Only_a_verified_record_whose_content_was_approved_is_offered_to_matching()
    {
        var draft = System();
        var verified = Verified(draft);
        // The Verified state with no verification record at all, so the state alone is not enough
        // to be offered to matching.
        var unapproved = System(state: LifecycleState.Verified);
        // Properly approved, yet the demo label still keeps it from matching.
        var demo = Verified(System(title: DemoLabel + " — example"));

        // A non-null description gives the reason the draft is not matchable.
        Assert.NotNull(draft.DescribeUnavailability());
        Assert.True(verified.IsAvailableForAutomaticMatching);
        Assert.False(unapproved.IsAvailableForAutomaticMatching);
        Assert.Contains("DEMO DATA", demo.DescribeUnavailability());
    }

    // ---- TestedSystemHash: follows the content, and only the content ----

    [Fact]
    public void Equal_content_hashes_alike_whatever_the_order_of_its_sets()
    {
        var first = System(products: new[] { "P1", "P2" }, hosts: new[] { Host("H1"), Host("H2", 200, 250) });
        // Products and hosts come in the other order, and the hosts carry other ids (H9, H8) with
        // the same limits; equal hashes show that neither order nor these ids enter the hash.
        var second = System(products: new[] { "P2", "P1" }, hosts: new[] { Host("H9", 200, 250), Host("H8") });

        Assert.Equal(TestedSystemHash.Compute(first), TestedSystemHash.Compute(second));
    }

    [Fact]
    public void A_changed_limit_changes_the_hash_and_voids_the_approval()
    {
        var verified = Verified(System());
        // The same record with the service diameter limit widened from 110 to 160, and an approval
        // of that new content.
        var edited = Verified(System(services: new[] { Service(maxDiameter: 160) }));
        // Every field comes from edited except Verification, which is the approval made for the
        // unedited record.
        var editedButStillCarryingOldApproval = new TestedSystem(edited.Id, edited.ManufacturerId, edited.Title,
            edited.EvidenceBasis, edited.LifecycleState, edited.Revision, edited.SystemReference, edited.Classification,
            edited.DataProvenance, edited.VerifiedBy, edited.ProductIds, edited.HostSpecs, edited.ServiceSpecs,
            edited.OpeningSpec, edited.InstallationRequirements, edited.Evidence, verified.Verification, edited.Scope,
            edited.ValidFrom, edited.ValidTo, edited.IsMasterLock, edited.Notes);

        Assert.NotEqual(TestedSystemHash.Compute(verified), TestedSystemHash.Compute(edited));
        Assert.True(TestedSystemHash.MatchesApproval(verified));
        // The kept approval hash is of the 110 mm content, so it no longer matches the 160 mm
        // record.
        Assert.False(TestedSystemHash.MatchesApproval(editedButStillCarryingOldApproval));
        // A stale approval is enough to withdraw the record from matching even though its state is
        // Verified.
        Assert.False(editedButStillCarryingOldApproval.IsAvailableForAutomaticMatching);
    }

    [Fact]
    public void A_lifecycle_transition_leaves_the_content_hash_unchanged()
    {
        var draft = System();

        // Verified changes the state, VerifiedBy and Verification but no limit, so the hash is
        // unchanged and an approval survives the move to Verified.
        Assert.Equal(TestedSystemHash.Compute(draft), TestedSystemHash.Compute(Verified(draft)));
    }

    [Fact]
    public void Scope_compares_limits_not_identity()
    {
        var one = System(id: "TS-1", title: "First reading");
        var other = System(id: "TS-2", title: "Second reading");
        // Only the opening size bound differs from the default: 50–300 instead of 50–200.
        var wider = System(id: "TS-3", opening: new OpeningSpec(OpeningShape.Circular, default, default,
            BoundedSpec.Create(50, 300), default, 0.6, null));

        // Scope ignores id and title, so two differently named records with the same limits
        // compare equal.
        Assert.Equal(TestedSystemHash.Scope(one), TestedSystemHash.Scope(other));
        // Compute does take id or title into account, so the same two records hash differently.
        Assert.NotEqual(TestedSystemHash.Compute(one), TestedSystemHash.Compute(other));
        // A wider opening bound changes the scope, so scope follows the limits.
        Assert.NotEqual(TestedSystemHash.Scope(one), TestedSystemHash.Scope(wider));
    }
}
