/*
 * Builds one fixed run of five openings, with levels, statuses and covering or nearest systems,
 * and passes it to the dashboard builder under different filters. Counters are checked against the
 * whole run and listed openings against each filter. Every test system belongs to manufacturer
 * M-1, which the names table maps to a display name so that a filter can find it by name.
 */
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Services;
using Xunit;

namespace BWICCompliance.Tests;

/// <summary>
/// The dashboard counts every opening of the run whatever it lists, and its filters list exactly
/// the openings that meet all of their parts.
/// </summary>
public class DashboardTests
{
    /// <summary>
    /// The only manufacturer known; every system built by the helper below uses M-1.
    /// </summary>
    private static readonly LibraryNames Names = new(new[] { new Manufacturer("M-1", "Acme Fire", null, null, true) });

    /// <summary>
    /// B-04 has neither a covering nor a nearest system, and B-05 has no level.
    /// </summary>
    private static readonly IReadOnlyList<AssessedOpening> Run = new[]
    {
        Opening("B-01", "Level 1", ComplianceStatus.Compliant, covering: System("FS-100")),
        Opening("B-02", "Level 1", ComplianceStatus.NonCompliant, nearest: System("FS-200")),
        Opening("B-03", "Level 2", ComplianceStatus.ReviewRequired, nearest: System("FS-100")),
        Opening("B-04", "Level 2", ComplianceStatus.NoTestedSystemFound),
        Opening("B-05", null, ComplianceStatus.Compliant, covering: System("FS-300")),
    };

    [Fact]
    public void The_counters_cover_every_opening_whatever_the_filter_lists()
    {
        // Only the status part is set; null leaves the other three parts open.
        var filter = new DashboardFilter(new[] { ComplianceStatus.Compliant }, null, null, null);
        var dashboard = DashboardBuilder.Build(Run, filter, Names);

        Assert.Equal(5, dashboard.Total);
        Assert.Equal(2, dashboard.CountOf(ComplianceStatus.Compliant));
        Assert.Equal(1, dashboard.CountOf(ComplianceStatus.NonCompliant));
        Assert.Equal(0, dashboard.CountOf(ComplianceStatus.InsufficientData));
        Assert.Equal(5, dashboard.Counts.Values.Sum());
        Assert.Equal(new[] { "B-01", "B-05" }, Marks(dashboard));
        // Hidden is the whole run minus those listed: 5 − 2 = 3.
        Assert.Equal(3, dashboard.Hidden);
        // B-05's missing level is not listed, and each level appears once.
        Assert.Equal(new[] { "Level 1", "Level 2" }, dashboard.Levels);
    }

    [Fact]
    public void Every_part_of_a_filter_must_be_met()
    {
        Assert.Equal(
            new[] { "B-01", "B-02" },
            Marks(DashboardBuilder.Build(Run, new DashboardFilter(null, "Level 1", null, null), Names)));

        // B-04 also meets the status and level parts but has no system, so no manufacturer, and
        // the lower-case manufacturer name matches only B-03, through its nearest system's M-1.
        Assert.Equal(
            new[] { "B-03" },
            Marks(DashboardBuilder.Build(Run, new DashboardFilter(
                new[] { ComplianceStatus.ReviewRequired, ComplianceStatus.NoTestedSystemFound }, "Level 2", "acme fire", null), Names)));

        // The search reaches the system an opening is reported against, covering or nearest.
        Assert.Equal(
            new[] { "B-01", "B-03" },
            Marks(DashboardBuilder.Build(Run, new DashboardFilter(null, null, null, "fs-100"), Names)));

        // An empty status list, a blank level and an empty string are treated as unset, so all
        // five openings are listed.
        Assert.Equal(5, DashboardBuilder.Build(Run, new DashboardFilter(Array.Empty<ComplianceStatus>(), " ", "", null), Names).Openings.Count);
    }

    [Fact]
    public void A_demo_record_behind_any_opening_is_flagged()
    {
        Assert.False(DashboardBuilder.Build(Run, null, Names).ContainsDemoData);

        // Only the title differs from the other systems; the demo marker in it is what sets the
        // flag.
        var withDemo = Run.Append(Opening("B-06", "Level 3", ComplianceStatus.Compliant,
            covering: System("DEMO-1", "DEMO DATA — NOT FOR CONSTRUCTION — Example")));
        Assert.True(DashboardBuilder.Build(withDemo.ToList(), null, Names).ContainsDemoData);
    }

    private static string[] Marks(ComplianceDashboard dashboard) =>
        dashboard.Openings.Select(o => o.Configuration.Opening.OpeningMark).ToArray();

    private static AssessedOpening Opening(
        string mark, string? level, ComplianceStatus status, TestedSystem? covering = null, TestedSystem? nearest = null)
    {
        // Masking the string hash keeps the element number within 16 bits; string hashes can
        // differ from one process to the next, and no assertion depends on this number.
        var bwic = new BwicOpening(
            new ElementRef("uid-" + mark, mark.GetHashCode() & 0xffff), mark, "Opening", "Rectangular",
            OpeningShape.Rectangular, DetectionSource.Rule, null,
            Length.FromMillimetres(300), Length.FromMillimetres(200), null, null,
            null, null, null, level, null, null, null, null);
        var configuration = new OpeningConfiguration(
            bwic, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
        // Without a nearest system, the covering one is passed as nearest too, which is why a
        // search for FS-100 also finds B-01.
        return new AssessedOpening(
            configuration,
            new ComplianceResult("uid-" + mark, status, "Because.", null),
            covering, null, null, nearest ?? covering);
    }

    /// <summary>
    /// The reference is used as both the system's id and its reference, and the manufacturer is
    /// always M-1.
    /// </summary>
    private static TestedSystem System(string reference, string title = "Collar system") =>
        new(reference, "M-1", title, EvidenceBasis.Tested, LifecycleState.Verified, 1, reference, null,
            DataProvenance.Manual, null, null, null, null, null, null, null, null, LibraryScope.Company,
            null, null, false, null);
}
