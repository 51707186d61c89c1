using System.Reflection;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using Xunit;

namespace BWICCompliance.Tests;

/// <summary>
/// The rules the model scan rests on between detection and assessment: which services are paired
/// with which opening and how far apart the openings in one host are, and which construction an
/// opening is attributed to when several are candidates; and what detection reports about the
/// openings it finds.
/// </summary>
public class ScanServicesTests
{
    private static Box3 Box(double x0, double y0, double z0, double x1, double y1, double z1) =>
        new(new Point3(x0, y0, z0), new Point3(x1, y1, z1));

    private static BwicOpening Opening(string mark, Box3? box) =>
        new(new ElementRef("opening-" + mark, mark.GetHashCode()), mark, "BWIC Opening", "Rectangular",
            OpeningShape.Rectangular, DetectionSource.Rule, "bwic-family-name",
            Length.FromMillimetres(300), Length.FromMillimetres(300), null, null, null,
            box?.Centre, box, "Level 1", null, null, null, null);

    private static MepCandidate Pipe(string name, Box3 box) =>
        new(new ElementRef("pipe-" + name, name.GetHashCode()), "OST_PipeCurves", "Pipes", "Pipe", name, box,
            ServiceType.Pipe, ServiceFormFactor.Circular, Length.FromMillimetres(100), null, null,
            null, new[] { "Copper" }, null, null, null, null, null, null);

    /// <summary>Which services reach the exact test for an opening, and the gaps between openings sharing a host.</summary>
    public class PairingAndSeparation
    {
        private static PenetrationPairing Pairing(double marginMm)
        {
            IntersectionSettings settings = IntersectionSettings.CreateDefault();
            settings.BroadPhaseMarginMillimetres = marginMm;
            return new PenetrationPairing(settings);
        }

        [Fact]
        public void Only_services_within_the_margin_of_an_opening_are_paired_with_it_in_collected_order()
        {
            // A 300 mm wall opening; one pipe runs through it, one passes 20 mm beside it and one
            // 200 mm away.
            BwicOpening opening = Opening("W01", Box(1000, 0, 1000, 1300, 200, 1300));
            MepCandidate beside = Pipe("beside", Box(1320, -500, 1100, 1420, 700, 1200));
            MepCandidate far = Pipe("far", Box(1500, -500, 1100, 1600, 700, 1200));
            MepCandidate through = Pipe("through", Box(1100, -500, 1100, 1200, 700, 1200));

            PairingResult result = Pairing(50).Pair(new[] { opening }, new[] { beside, far, through });

            OpeningShortlist shortlist = Assert.Single(result.Shortlists);
            Assert.True(shortlist.WasSearchable);
            Assert.Equal(new[] { beside, through }, shortlist.Candidates);
            Assert.Equal(2, result.PairsToTest);
            Assert.Equal(3, result.ServicesIndexed);
            Assert.Equal(1, result.PairsAvoided);

            // With no margin the pipe that only passes near is never tested at all.
            PairingResult strict = Pairing(0).Pair(new[] { opening }, new[] { beside, far, through });
            Assert.Equal(new[] { through }, strict.Shortlists[0].Candidates);
        }

        [Fact]
        public void A_long_service_through_two_openings_is_paired_once_with_each_and_a_boxless_opening_is_unsearchable()
        {
            BwicOpening west = Opening("W01", Box(0, 0, 1000, 300, 200, 1300));
            BwicOpening east = Opening("W02", Box(12000, 0, 1000, 12300, 200, 1300));
            BwicOpening unknown = Opening("W03", null);
            // A 13 m run along X through both walls' openings, and a short pipe near neither.
            MepCandidate main = Pipe("main", Box(-500, 50, 1100, 12800, 150, 1200));
            MepCandidate spur = Pipe("spur", Box(6000, 5000, 0, 6100, 5100, 3000));

            PairingResult result = Pairing(50).Pair(new[] { west, unknown, east }, new[] { main, spur });

            Assert.Equal(new[] { west, unknown, east }, result.Shortlists.Select(s => s.Opening));
            Assert.Equal(new[] { main }, result.Shortlists[0].Candidates);
            Assert.Equal(new[] { main }, result.Shortlists[2].Candidates);
            Assert.False(result.Shortlists[1].WasSearchable);
            Assert.Empty(result.Shortlists[1].Candidates);
            Assert.Equal(2, result.PairsToTest);
            Assert.Equal(4, result.PairsAvoided);
        }

        private static HostConstruction Host(string id) =>
            new(new ElementRef(id, id.GetHashCode()), HostKind.Wall, "Blockwork 200", HostResolutionMethod.GeometricContainment,
                HostMaterialFamily.Blockwork, null, Length.FromMillimetres(200), null, null, Trilean.Indeterminate);

        private static OpeningConfiguration In(BwicOpening opening, HostConstruction host) =>
            new(opening, host, null, null, null, null, null, null, null, null, null, null, null, null, null);

        [Fact]
        public void Each_opening_is_given_the_clear_gap_to_the_nearest_other_opening_in_its_own_host()
        {
            HostConstruction wallA = Host("wall-a");
            HostConstruction wallB = Host("wall-b");
            // Three openings in wall A, 200 mm and then 300 mm apart, and one in wall B 20 mm from the
            // first: an opening in another host is no neighbour, and one alone in its host has no gap.
            BwicOpening a = Opening("A", Box(0, 0, 1000, 300, 200, 1300));
            BwicOpening b = Opening("B", Box(500, 0, 1000, 800, 200, 1300));
            BwicOpening c = Opening("C", Box(1100, 0, 1000, 1400, 200, 1300));
            BwicOpening d = Opening("D", Box(320, 200, 1000, 480, 400, 1300));

            IReadOnlyDictionary<string, ProximityFigure> figures = OpeningSeparationCalculator.Measure(new[]
            {
                In(a, wallA), In(b, wallA), In(c, wallA), In(d, wallB), In(Opening("X", null), null)
            });

            Assert.Equal(3, figures.Count);
            Assert.Equal(200, figures[OpeningSeparationCalculator.Key(a.Ref)].Distance!.Value.Millimetres, 6);
            Assert.Equal(200, figures[OpeningSeparationCalculator.Key(b.Ref)].Distance!.Value.Millimetres, 6);
            ProximityFigure toC = figures[OpeningSeparationCalculator.Key(c.Ref)];
            Assert.Equal(300, toC.Distance!.Value.Millimetres, 6);
            Assert.Contains("'B'", toC.Note);
            Assert.False(figures.ContainsKey(OpeningSeparationCalculator.Key(d.Ref)));
        }

        [Fact]
        public void A_sibling_without_a_box_leaves_the_gap_unestablished_rather_than_a_minimum_over_the_rest()
        {
            HostConstruction wall = Host("wall-a");
            BwicOpening a = Opening("A", Box(0, 0, 1000, 300, 200, 1300));
            BwicOpening b = Opening("B", Box(2000, 0, 1000, 2300, 200, 1300));
            BwicOpening lost = Opening("L", null);

            IReadOnlyDictionary<string, ProximityFigure> figures =
                OpeningSeparationCalculator.Measure(new[] { In(a, wall), In(b, wall), In(lost, wall) });

            ProximityFigure figure = figures[OpeningSeparationCalculator.Key(a.Ref)];
            Assert.Null(figure.Distance);
            Assert.False(figure.IsAbsent);
            Assert.Contains("'L'", figure.Note);
        }

        [Fact]
        public void A_riser_is_a_neighbour_in_every_slab_it_passes_through()
        {
            HostConstruction lower = Host("slab-1");
            HostConstruction upper = Host("slab-2");
            // The riser is assessed against the lower slab and also crosses the upper one, where a
            // sleeve sits 150 mm from it.
            BwicOpening riser = Opening("R", Box(0, 0, -50, 400, 400, 3650));
            BwicOpening sleeve = Opening("S", Box(550, 0, 3000, 700, 150, 3250));
            var riserConfiguration = new OpeningConfiguration(
                riser, lower, null, null, null, null, null, null, null, null, null, null, null, null, null, new[] { upper });

            IReadOnlyDictionary<string, ProximityFigure> figures =
                OpeningSeparationCalculator.Measure(new[] { riserConfiguration, In(sleeve, upper) });

            Assert.Equal(150, figures[OpeningSeparationCalculator.Key(sleeve.Ref)].Distance!.Value.Millimetres, 6);
            Assert.Equal(150, figures[OpeningSeparationCalculator.Key(riser.Ref)].Distance!.Value.Millimetres, 6);
        }

        [Fact]
        public void Diagonal_neighbours_are_measured_corner_to_corner()
        {
            // 300 mm apart along X and 400 mm apart in Z: 500 mm clear.
            Assert.Equal(500, OpeningSeparationCalculator.Between(
                Box(0, 0, 0, 100, 100, 100), Box(400, 0, 500, 500, 100, 600)), 6);
            Assert.Equal(0, OpeningSeparationCalculator.Between(
                Box(0, 0, 0, 100, 100, 100), Box(50, 50, 50, 150, 150, 150)), 6);
        }

        [Fact]
        public void A_blank_opening_names_what_an_unsearched_category_puts_through_it()
        {
            BwicOpening blank = Opening("W01", Box(1000, 0, 1000, 1300, 200, 1300));
            BwicOpening empty = Opening("W02", Box(5000, 0, 1000, 5300, 200, 1300));
            var basket = new NoticedElement(new ElementRef("gm-1", 7), "OST_GenericModel", "Generic Models",
                "Cable Basket", "300 wide", Box(900, -400, 1150, 1400, 600, 1200));

            IReadOnlyDictionary<string, string> notes = BlankOpeningProbe.Explain(new[] { blank, empty }, new[] { basket }, 50, 20);

            string note = Assert.Single(notes).Value;
            Assert.True(notes.ContainsKey(blank.Ref.UniqueId));
            Assert.Contains("Generic Models (1)", note);
            Assert.Contains("Cable Basket: 300 wide", note);
        }
    }

    /// <summary>Which construction an opening is attributed to when more than one could hold it.</summary>
    public class HostAttribution
    {
        private static HostFootprint Slab(double bottom, double top) =>
            HostFootprint.FromBox(Box(0, 0, bottom, 10000, 10000, top));

        /// <summary>A wall along X from 0 to 5000, centred on y = <paramref name="axisY"/>, 3000 tall.</summary>
        private static HostFootprint WallAlongX(double axisY, double width) =>
            HostFootprint.FromWall(
                Box(0, axisY - (width / 2), 0, 5000, axisY + (width / 2), 3000),
                new Point3(0, axisY, 0), new Point3(5000, axisY, 0), width);

        [Fact]
        public void Choose_picks_the_construction_that_holds_the_point_deepest()
        {
            // A 200 mm wall, and a 1 m thick block built against it that overlaps its face by 50 mm.
            // The point is 60 mm off the wall's mid-plane and 10 mm inside the block's face.
            HostFootprint wall = WallAlongX(100, 200);
            HostFootprint block = HostFootprint.FromBox(Box(0, 150, 0, 5000, 1150, 3000));
            var point = new Point3(2500, 160, 1500);

            HostChoice choice = HostAttributor.Choose(point, new[] { block, wall }, 0, 300);

            Assert.Equal(1, choice.Index);
            Assert.Equal(2, choice.Containing);
            Assert.Equal(HostAttributionQuality.Decisive, choice.Quality);
            Assert.Equal(0.4, choice.Depth, 6);
        }

        [Fact]
        public void Choose_calls_two_equally_good_walls_ambiguous()
        {
            // Two walls crossing at right angles; the point sits where both mid-planes meet.
            HostFootprint alongX = WallAlongX(1000, 200);
            HostFootprint alongY = HostFootprint.FromWall(
                Box(900, 0, 0, 1100, 5000, 3000), new Point3(1000, 0, 0), new Point3(1000, 5000, 0), 200);

            HostChoice choice = HostAttributor.Choose(new Point3(1000, 1000, 1500), new[] { alongX, alongY }, 0, 300);

            Assert.Equal(HostAttributionQuality.Ambiguous, choice.Quality);
            Assert.Equal(2, choice.Containing);
        }

        [Fact]
        public void Choose_sets_aside_a_slab_too_thin_for_the_opening_to_be_a_hole_in()
        {
            // A 300 mm tall wall opening whose centre sits in the slab it rests on and in the wall.
            HostFootprint slab = Slab(-250, 0);
            HostFootprint wall = WallAlongX(100, 200);
            var point = new Point3(2500, 100, -10);

            Assert.True(HostAttributor.CannotSpan(slab, 300));
            HostChoice withWall = HostAttributor.Choose(point, new[] { slab, wall }, 10, 300);
            Assert.Equal(1, withWall.Index);
            Assert.Equal(HostAttributionQuality.Sole, withWall.Quality);

            // With only the slab there is nothing that can hold it.
            HostChoice alone = HostAttributor.Choose(point, new[] { slab }, 10, 300);
            Assert.True(alone.Index < 0);
            Assert.Equal(HostAttributionQuality.None, alone.Quality);
        }

        [Fact]
        public void A_diagonal_wall_holds_only_its_strip_not_its_bounding_box()
        {
            // A 200 mm wall at 45 degrees from (0,0) to (3000,3000): its box is 3 m square.
            HostFootprint wall = HostFootprint.FromWall(
                Box(-71, -71, 0, 3071, 3071, 3000), new Point3(0, 0, 0), new Point3(3000, 3000, 0), 200);

            Assert.Equal(1d, HostAttributor.DepthOf(new Point3(1500, 1500, 1000), wall), 6);
            // Inside the box, well off the strip.
            Assert.True(double.IsNaN(HostAttributor.DepthOf(new Point3(2500, 500, 1000), wall)));
            // 50 mm off the axis is half way to the face.
            double off = 50 / Math.Sqrt(2);
            Assert.Equal(0.5, HostAttributor.DepthOf(new Point3(1500 + off, 1500 - off, 1000), wall), 6);
        }

        [Fact]
        public void A_shaft_passes_through_every_slab_it_spans_and_the_lowest_clear_one_comes_first()
        {
            // A riser 3500 mm tall through the slab at level 1 and clear through the slab above,
            // with the slab at level 2 only partly spanned.
            HostFootprint lower = Slab(0, 250);
            HostFootprint upper = Slab(3000, 3250);
            HostFootprint top = Slab(3400, 3800);
            Box3 riser = Box(1000, 1000, -50, 1400, 1400, 3650);

            IReadOnlyList<HostCrossing> crossings = HostCrossings.Find(riser, new[] { top, upper, lower });

            Assert.Equal(new[] { 2, 1, 0 }, crossings.Select(c => c.Index));
            Assert.True(crossings[0].IsClearThrough);
            Assert.False(crossings[2].IsClearThrough);
            Assert.Equal(250, crossings[2].SpannedMillimetres, 6);
            Assert.Equal(400, crossings[2].ThicknessMillimetres, 6);
        }

        [Fact]
        public void A_wall_opening_resting_on_a_slab_or_a_wall_beside_a_shaft_is_not_a_crossing()
        {
            // The opening's box touches the slab below it and dips 10 mm into it.
            HostFootprint slab = Slab(-250, 0);
            Box3 wallOpening = Box(1000, 0, -10, 1300, 200, 290);
            Assert.True(HostCrossings.IsPassingThrough(slab, 300));
            Assert.Empty(HostCrossings.Find(wallOpening, new[] { slab }));

            // A wall whose face the shaft touches is not under the shaft's middle.
            HostFootprint wall = WallAlongX(100, 200);
            Box3 shaft = Box(1000, 200, 0, 1400, 600, 3500);
            Assert.True(HostCrossings.IsPassingThrough(wall, 3500));
            Assert.Empty(HostCrossings.Find(shaft, new[] { wall }));

            // A wall that stands taller than the opening is not one it can pass through at all.
            Assert.False(HostCrossings.IsPassingThrough(wall, 300));
        }
    }

    /// <summary>What detection finds and what it says about the openings it found.</summary>
    public class Detection
    {
        private static CandidateElement Candidate(long id, string family, string type, Dictionary<string, string> parameters, bool boxed = true) =>
            new(new ElementRef("element-" + id, id), "OST_GenericModel", "Generic Models", family, type,
                parameters, null, "Level 1", null, null, null, boxed ? Box(0, 0, 0, 300, 200, 300) : null, null);

        [Fact]
        public async Task Openings_are_credited_to_their_rule_and_weak_marks_and_sizes_are_counted()
        {
            Model.Candidates = new[]
            {
                Candidate(1, "BWIC Opening", "Rectangular", new() { ["BWIC ID"] = "W-01", ["Width"] = "300", ["Height"] = "300" }),
                Candidate(2, "BWIC Opening", "Rectangular", new() { ["BWIC ID"] = "w-01", ["Width"] = "300", ["Height"] = "300" }),
                Candidate(3, "Generic Hole", "BWIC 150", new(), boxed: false),
                Candidate(4, "Door Leaf", "Plain", new()),
                Candidate(5, "BWIC Opening", "Rectangular", new() { ["BWIC ID"] = " ", ["Width"] = "300", ["Height"] = "300" }),
            };
            var service = new BwicDetectionService(
                DispatchProxy.Create<ICandidateElementProvider, Model>(),
                DispatchProxy.Create<IProjectSettingsStore, Model>(),
                DispatchProxy.Create<IAppLogger, Model>());

            BwicDetectionResult result = await service.DetectAsync("project", null);

            Assert.Equal(5, result.CandidatesConsidered);
            Assert.Equal(new[] { "W-01", "w-01", "3", "5" }, result.Openings.Select(o => o.OpeningMark));
            Assert.Equal(new[] { 3, 1, 0 }, result.RuleSummaries.Select(r => r.OpeningsFound));
            Assert.Equal(1, result.RejectionsByReason["no-rule-matched"]);
            // The third has no BWIC ID and the fifth a blank one, so their element ids stand in; the
            // third has neither a size nor a box to read one from.
            Assert.Equal(2, result.MarkedByElementId);
            Assert.Equal(1, result.WithoutUsableDimensions);
            Assert.Equal(new[] { "W-01" }, result.DuplicateMarks);
            Assert.True(result.HasDataQualityWarnings);
            Assert.Equal("detection-settings.json", result.SettingsLocation);
        }

        /// <summary>The model's adapter, the project's settings and the log, all at once.</summary>
        public class Model : DispatchProxy
        {
            public static IReadOnlyList<CandidateElement> Candidates { get; set; } = Array.Empty<CandidateElement>();

            protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
            {
                nameof(IProjectSettingsStore.LoadDetectionSettings) => BwicDetectionSettings.CreateDefault(),
                nameof(IProjectSettingsStore.LoadScanScope) => ScanScopeSettings.CreateDefault(),
                nameof(IProjectSettingsStore.DescribeLocation) => "detection-settings.json",
                nameof(ICandidateElementProvider.CollectAsync) => Task.FromResult(Candidates),
                nameof(IAppLogger.ForScope) => this,
                _ when method.DeclaringType == typeof(IAppLogger) => null,
                _ => throw new NotSupportedException(method.Name),
            };
        }
    }
}
