/*
 * Builds small checks, systems and candidates from fixed filler values, so that each test below
 * changes only verdicts, ids or lists and reads back what the model derives from them. The helpers
 * stack: a candidate is a system plus one check per verdict given. The data-completeness and
 * shared-result tests build their objects directly.
 */
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Values;
using Xunit;

namespace BWICCompliance.Tests;

/// <summary>
/// The rules the assessment model itself carries: how checks are tallied, when a candidate covers
/// an opening, which candidates are alternatives or near misses, when an opening's data is
/// complete enough to match, and what a result says once it is shared between openings.
/// </summary>
public class AssessmentModelTests
{
    /// <summary>
    /// The id defaults to "c1" and the label is built from it; only the verdict differs between the
    /// checks these tests build.
    /// </summary>
    private static CheckOutcome Check(CheckVerdict verdict, string id = "c1") =>
        new(id, "Label " + id, verdict, "model", "documented", "why", null, ParseConfidence.Exact, null, null);

    /// <summary>
    /// Only the id varies; the reference is "REF-" plus the id, and everything else is the same for
    /// every system.
    /// </summary>
    private static TestedSystem System(string id) =>
        new(id, "MFR", "System " + id, EvidenceBasis.Tested, LifecycleState.Verified, 1, "REF-" + id, null,
            DataProvenance.Manual, null, null, null, null, null, null, null, null, LibraryScope.Global,
            null, null, false, null);

    /// <summary>
    /// Each verdict becomes a check with id "c0", "c1" and so on, in order; every candidate gets
    /// the same 0.5.
    /// </summary>
    private static CandidateMatch Candidate(string id, params CheckVerdict[] verdicts) =>
        new(System(id), verdicts.Select((v, i) => Check(v, "c" + i)).ToList(), 0.5);

    [Fact]
    public void Tally_counts_each_verdict_and_not_applicable_as_nothing()
    {
        // Six entries, including a NotApplicable and a null, but the expected counts add up to
        // four, so neither of those two is counted.
        var tally = new CheckTally(new[]
        {
            Check(CheckVerdict.Pass), Check(CheckVerdict.Fail), Check(CheckVerdict.Fail),
            Check(CheckVerdict.Indeterminate), Check(CheckVerdict.NotApplicable), null!,
        });

        Assert.Equal((1, 2, 1), (tally.Passed, tally.Failed, tally.Indeterminate));
    }

    /// <summary>
    /// A pass next to only NotApplicable checks is clear, but all NotApplicable or no checks at all
    /// is not, because a pass is required.
    /// </summary>
    [Theory]
    [InlineData(new[] { CheckVerdict.Pass, CheckVerdict.NotApplicable }, true)]
    [InlineData(new[] { CheckVerdict.Pass, CheckVerdict.Fail }, false)]
    [InlineData(new[] { CheckVerdict.Pass, CheckVerdict.Indeterminate }, false)]
    [InlineData(new[] { CheckVerdict.NotApplicable, CheckVerdict.NotApplicable }, false)]
    [InlineData(new CheckVerdict[0], false)]
    public void A_candidate_covers_only_with_a_pass_and_nothing_failed_or_unanswered(CheckVerdict[] verdicts, bool clear)
    {
        Assert.Equal(clear, Candidate("A", verdicts).IsClear);
    }

    [Theory]
    [InlineData(CheckVerdict.Fail, true)]
    [InlineData(CheckVerdict.Indeterminate, true)]
    [InlineData(CheckVerdict.Pass, false)]
    [InlineData(CheckVerdict.NotApplicable, false)]
    public void Failed_and_unanswered_checks_block(CheckVerdict verdict, bool blocks)
    {
        Assert.Equal(blocks, Check(verdict).Blocks);
    }

    [Fact]
    public void Alternatives_are_the_other_clear_candidates_and_near_misses_the_closest_uncovered()
    {
        // A and B are clear; C has one pass and one Indeterminate check, and D has two failed
        // checks.
        var best = Candidate("A", CheckVerdict.Pass);
        var also = Candidate("B", CheckVerdict.Pass);
        var near = Candidate("C", CheckVerdict.Pass, CheckVerdict.Indeterminate);
        var far = Candidate("D", CheckVerdict.Fail, CheckVerdict.Fail);
        var outcome = new MatchOutcome(best, new[] { best, also, near, far }, 4);

        // A is the best match, so it is left out and only B is reported as also covering.
        Assert.Equal(new[] { "B" }, outcome.AlsoCover.Select(c => c.System.Id));
        // Clear candidates are never near misses. The limit of 1 keeps only C, which has one
        // blocking check; with 3, D, which has two, follows it.
        Assert.Equal(new[] { "C" }, outcome.NearMisses(1).Select(c => c.System.Id));
        Assert.Equal(new[] { "C", "D" }, outcome.NearMisses(3).Select(c => c.System.Id));
        Assert.Empty(outcome.Excluded);
    }

    [Fact]
    public void Data_is_sufficient_only_when_nothing_required_is_missing()
    {
        var sources = new Dictionary<string, string>
        {
            ["host fire rating"] = "the wall type's Fire Rating parameter",
            ["annular gap"] = "measured from the opening and the service",
        };
        // Neither object lists a fact in the fourth argument that the other needs. Only the
        // incomplete one lists "host fire rating" in the third argument, and that is what makes it
        // insufficient.
        var complete = new DataCompleteness(new[] { "service type" }, new[] { "annular gap" }, null, new[] { "insulation" }, sources);
        var incomplete = new DataCompleteness(new[] { "service type" }, null, new[] { "host fire rating" }, null, sources);

        Assert.True(complete.IsSufficientForMatching);
        Assert.False(incomplete.IsSufficientForMatching);
        // "1 of the 2" counts "service type" as known and "host fire rating" as not.
        Assert.Contains("1 of the 2 facts", incomplete.Describe());
        Assert.Contains("host fire rating", incomplete.Describe());
        Assert.Contains("Not needed for this opening: insulation.", complete.Describe());
        // Of the incomplete object's facts, only "host fire rating" has an entry in the sources
        // map, so only it is described.
        Assert.Equal("host fire rating: the wall type's Fire Rating parameter", incomplete.DescribeSources());
        Assert.Equal(string.Empty, new DataCompleteness(null, null, new[] { "service size" }, null).DescribeSources());
    }

    [Fact]
    public void A_shared_result_keeps_its_conclusion_when_retargeted_and_stamped()
    {
        var result = new ComplianceResult("opening-1", ComplianceStatus.NonCompliant, "Too big.", "SERVICE_SIZE_OUT_OF_RANGE",
            new[] { Check(CheckVerdict.Fail) });
        var stamp = new VersionStamp("1.2.0", "bwic-default", "1.0.0", "sha256:r", "42", "sha256:l");

        // Retargets first and then stamps, chaining the two copies.
        var moved = result.ForOpening("opening-2").WithVersions(stamp);

        Assert.Equal("opening-2", moved.OpeningId);
        Assert.Equal((result.Status, result.Reason, result.ReasonCode, result.Checks), (moved.Status, moved.Reason, moved.ReasonCode, moved.Checks));
        Assert.Same(stamp, moved.Versions);
        // The original result keeps no stamp, so the two calls left it unchanged.
        Assert.Null(result.Versions);
        Assert.Equal("Outside Tested Scope", moved.StatusText);
        // The database version joins the stamp's fifth and sixth values: "42" plus " systems, "
        // plus "sha256:l".
        Assert.Equal("42 systems, sha256:l", stamp.DatabaseVersion);
    }
}
