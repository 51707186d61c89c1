using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Resolution;
using BWICCompliance.Core.Model.Values;
using Xunit;

namespace BWICCompliance.Tests;

/// <summary>
/// The modelling rules the scan and the rules engine rest on: what a modelled construction,
/// material or shape falls within, which clearance rule a shape is read by, when a service is
/// contained in its opening, how an opening's services are counted, and which categories carry
/// insulation.
/// </summary>
public class ModellingRulesTests
{
    /// <summary>The construction taxonomy: Covers(modelled, documented), rigidity and what is offered.</summary>
    public class Taxonomy
    {
        [Theory]
        [InlineData(HostMaterialFamily.Concrete, HostMaterialFamily.Concrete, Trilean.True)]
        [InlineData(HostMaterialFamily.HollowcorePrecastConcrete, HostMaterialFamily.Concrete, Trilean.True)]
        [InlineData(HostMaterialFamily.HollowcorePrecastConcrete, HostMaterialFamily.PrecastConcrete, Trilean.True)]
        [InlineData(HostMaterialFamily.ClayBrickwork, HostMaterialFamily.Masonry, Trilean.True)]
        [InlineData(HostMaterialFamily.AutoclavedAeratedConcreteBlockwork, HostMaterialFamily.AeratedConcrete, Trilean.True)]
        [InlineData(HostMaterialFamily.AutoclavedAeratedConcreteBlockwork, HostMaterialFamily.Masonry, Trilean.True)]
        [InlineData(HostMaterialFamily.Concrete, HostMaterialFamily.PrecastConcrete, Trilean.Indeterminate)]
        [InlineData(HostMaterialFamily.Masonry, HostMaterialFamily.DenseConcreteBlockwork, Trilean.Indeterminate)]
        [InlineData(HostMaterialFamily.Unknown, HostMaterialFamily.Concrete, Trilean.Indeterminate)]
        [InlineData(HostMaterialFamily.Other, HostMaterialFamily.Other, Trilean.Indeterminate)]
        [InlineData(HostMaterialFamily.TimberFrame, HostMaterialFamily.Masonry, Trilean.False)]
        [InlineData(HostMaterialFamily.Blockwork, HostMaterialFamily.Brickwork, Trilean.False)]
        [InlineData(HostMaterialFamily.FlexiblePlasterboardStud, HostMaterialFamily.RigidPlasterboardStud, Trilean.False)]
        public void A_modelled_construction_is_covered_by_itself_and_anything_broader_it_is_a_kind_of(
            HostMaterialFamily modelled, HostMaterialFamily documented, Trilean expected)
        {
            Assert.Equal(expected, ConstructionTaxonomy.Covers(modelled, documented));
        }

        [Fact]
        public void Every_established_construction_covers_itself()
        {
            foreach (HostMaterialFamily family in Enum.GetValues<HostMaterialFamily>())
            {
                if (family == HostMaterialFamily.Unknown || family == HostMaterialFamily.Other) continue;
                Assert.Equal(Trilean.True, ConstructionTaxonomy.Covers(family, family));
            }
        }

        [Theory]
        [InlineData(ServiceMaterial.StainlessSteel, ServiceMaterial.Steel, Trilean.True)]
        [InlineData(ServiceMaterial.Hdpe, ServiceMaterial.GenericPlastic, Trilean.True)]
        [InlineData(ServiceMaterial.Copper, ServiceMaterial.Copper, Trilean.True)]
        [InlineData(ServiceMaterial.Steel, ServiceMaterial.StainlessSteel, Trilean.Indeterminate)]
        [InlineData(ServiceMaterial.Copper, ServiceMaterial.Unknown, Trilean.Indeterminate)]
        [InlineData(ServiceMaterial.GalvanisedSteel, ServiceMaterial.StainlessSteel, Trilean.False)]
        [InlineData(ServiceMaterial.Pvc, ServiceMaterial.Steel, Trilean.False)]
        public void A_modelled_service_material_is_covered_by_the_material_it_is_a_kind_of(
            ServiceMaterial modelled, ServiceMaterial documented, Trilean expected)
        {
            Assert.Equal(expected, ConstructionTaxonomy.Covers(modelled, documented));
        }

        [Theory]
        [InlineData(OpeningShape.Circular, OpeningShape.Circular, Trilean.True)]
        [InlineData(OpeningShape.Slotted, OpeningShape.Rectangular, Trilean.False)]
        [InlineData(OpeningShape.Rectangular, OpeningShape.Circular, Trilean.False)]
        [InlineData(OpeningShape.Unknown, OpeningShape.Circular, Trilean.Indeterminate)]
        public void An_opening_shape_is_covered_only_by_the_same_shape(
            OpeningShape modelled, OpeningShape documented, Trilean expected)
        {
            Assert.Equal(expected, ConstructionTaxonomy.Covers(modelled, documented));
        }

        [Theory]
        [InlineData(HostMaterialFamily.Masonry, true)]
        [InlineData(HostMaterialFamily.Concrete, true)]
        [InlineData(HostMaterialFamily.AeratedConcrete, true)]
        [InlineData(HostMaterialFamily.HollowcorePrecastConcrete, true)]
        [InlineData(HostMaterialFamily.ClayBrickwork, true)]
        [InlineData(HostMaterialFamily.SteelFrame, false)]
        [InlineData(HostMaterialFamily.FlexiblePlasterboardStud, false)]
        [InlineData(HostMaterialFamily.TimberFrame, false)]
        [InlineData(HostMaterialFamily.Composite, false)]
        [InlineData(HostMaterialFamily.Unknown, false)]
        public void Masonry_and_concrete_and_their_kinds_are_rigid_and_frames_are_not(HostMaterialFamily family, bool rigid)
        {
            Assert.Equal(rigid, ConstructionTaxonomy.IsRigid(family));
        }

        [Fact]
        public void What_is_offered_follows_the_host_kind_and_the_service_type_and_an_unknown_narrows_nothing()
        {
            Assert.Contains(HostMaterialFamily.Masonry, ConstructionTaxonomy.OfferedFor(HostKind.Wall));
            Assert.DoesNotContain(HostMaterialFamily.SuspendedMineralFibreCeiling, ConstructionTaxonomy.OfferedFor(HostKind.Wall));
            Assert.Contains(HostMaterialFamily.SuspendedMineralFibreCeiling, ConstructionTaxonomy.OfferedFor(HostKind.Ceiling));
            Assert.Contains(HostMaterialFamily.HollowcorePrecastConcrete, ConstructionTaxonomy.OfferedFor(HostKind.Floor));
            Assert.Empty(ConstructionTaxonomy.OfferedFor(HostKind.Unknown));

            Assert.Contains(ServiceMaterial.Copper, ConstructionTaxonomy.OfferedFor(ServiceType.Pipe));
            Assert.Contains(ServiceMaterial.Pvc, ConstructionTaxonomy.OfferedFor(ServiceType.Pipe));
            Assert.DoesNotContain(ServiceMaterial.VitrifiedClay, ConstructionTaxonomy.OfferedFor(ServiceType.CableTray));
            Assert.Empty(ConstructionTaxonomy.OfferedFor(ServiceType.Unknown));
        }
    }

    /// <summary>Which clearance rule a shape is read by, and when a service is contained.</summary>
    public class Clearance
    {
        [Theory]
        [InlineData(OpeningShape.Circular, ClearanceRule.AnnularGap)]
        [InlineData(OpeningShape.Rectangular, ClearanceRule.MinimumClearance)]
        [InlineData(OpeningShape.Slotted, ClearanceRule.MinimumClearance)]
        [InlineData(OpeningShape.Other, ClearanceRule.MinimumClearance)]
        [InlineData(OpeningShape.Unknown, ClearanceRule.MinimumClearance)]
        public void Only_a_circular_opening_is_read_by_its_annular_gap(OpeningShape shape, ClearanceRule rule)
        {
            Assert.Equal(rule, ClearanceRules.For(shape));
            Assert.Equal(rule == ClearanceRule.AnnularGap, ClearanceRules.UsesAnnularGap(shape));
        }

        private static ClearanceProfile Profile(double left, double right, double bottom, double top) =>
            new(Length.FromMillimetres(left), Length.FromMillimetres(right),
                Length.FromMillimetres(bottom), Length.FromMillimetres(top), null);

        [Fact]
        public void The_tightest_side_decides_and_a_negative_side_is_a_service_crossing_that_edge()
        {
            ClearanceProfile inside = Profile(40, 25, 60, 30);
            Assert.True(inside.IsContained);
            Assert.Equal(25, inside.Minimum.Millimetres);
            Assert.Equal("right", inside.TightestSide);

            ClearanceProfile crossing = Profile(40, 25, -12, 30);
            Assert.False(crossing.IsContained);
            Assert.Equal(-12, crossing.Minimum.Millimetres);
            Assert.Equal("bottom", crossing.TightestSide);

            // Touching an edge is still inside.
            Assert.True(Profile(0, 10, 10, 10).IsContained);
        }
    }

    /// <summary>What occupies an opening, and how its services are counted.</summary>
    public class OpeningContents
    {
        private static readonly BwicOpening Opening = new(
            new ElementRef("opening", 1), "B1", "BWIC Opening", "200x200", OpeningShape.Rectangular,
            DetectionSource.Rule, "rule", Length.FromMillimetres(200), Length.FromMillimetres(200), null, null,
            null, null, null, null, null, null, null, null);

        private static Penetration Through(long id, IntersectionOutcome outcome, string? run = null, bool material = true) =>
            new("opening",
                new PenetratingService(
                    new ElementRef("service-" + id, id),
                    new ServiceClassificationResult(ServiceType.Pipe, ParseConfidence.High,
                        material ? ServiceMaterial.Copper : ServiceMaterial.Unknown,
                        material ? ParseConfidence.High : ParseConfidence.Failed,
                        ServiceFormFactor.Circular, "category", null, null, null, null, null),
                    Length.FromMillimetres(50), null, null, runId: run ?? "service-" + id),
                outcome, null, Trilean.True, null, null, Trilean.True);

        private static OpeningConfiguration With(params Penetration[] penetrations) =>
            new(Opening, null, penetrations, null, null, null, null, null, null, null, null, null, null, null, null);

        [Fact]
        public void A_service_found_not_to_intersect_does_not_occupy_and_an_unproven_one_does()
        {
            OpeningConfiguration clear = With(Through(2, IntersectionOutcome.NoIntersection));
            Assert.True(clear.IsBlank);
            Assert.Equal(0, clear.ServiceCount);

            OpeningConfiguration unproven = With(
                Through(2, IntersectionOutcome.NoIntersection),
                Through(3, IntersectionOutcome.BoundingBoxOnly),
                Through(4, IntersectionOutcome.GeometryFailed));
            Assert.False(unproven.IsBlank);
            Assert.Equal(2, unproven.OccupyingPenetrations.Count);
            Assert.Equal(2, unproven.ServiceCount);
            Assert.Equal(0, unproven.ConfirmedServiceCount);
        }

        [Fact]
        public void Parts_of_one_run_count_as_one_service_confirmed_when_any_part_is()
        {
            OpeningConfiguration run = With(
                Through(2, IntersectionOutcome.ConfirmedThrough, "tray-run"),
                Through(3, IntersectionOutcome.BoundingBoxOnly, "tray-run"),
                Through(4, IntersectionOutcome.ConfirmedPartial));

            Assert.Equal(2, run.ServiceCount);
            Assert.Equal(2, run.ConfirmedServiceCount);
            Assert.True(run.IsMultiService);
        }

        [Fact]
        public void An_unproven_service_or_one_of_no_established_material_needs_review_and_a_proven_one_does_not()
        {
            Assert.False(With(Through(2, IntersectionOutcome.ConfirmedThrough)).NeedsReview);
            Assert.True(With(Through(2, IntersectionOutcome.BoundingBoxOnly)).NeedsReview);
            Assert.True(With(Through(2, IntersectionOutcome.ConfirmedThrough, material: false)).NeedsReview);
            Assert.True(With().WithUnsearchedNote("a sprinkler is in it").NeedsReview);
            Assert.False(With().NeedsReview);
        }
    }

    /// <summary>Which categories carry insulation as an element of their own, and which carry none.</summary>
    public class Insulation
    {
        [Theory]
        [InlineData("OST_PipeCurves", true, false)]
        [InlineData("OST_DuctFitting", true, false)]
        [InlineData("OST_CableTray", false, true)]
        [InlineData("OST_Conduit", false, true)]
        [InlineData("OST_FabricationPipework", false, false)]
        [InlineData("OST_GenericModel", false, false)]
        public void Pipes_and_ducts_hold_insulation_elements_and_cable_carriers_hold_none(
            string category, bool separate, bool none)
        {
            Assert.Equal(separate, InsulationCapability.IsHeldAsASeparateElement(category));
            Assert.Equal(none, InsulationCapability.CannotCarryAny(category));
        }
    }
}
