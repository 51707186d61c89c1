using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// The "is a kind of" relation between the values a construction, a service material or an
    /// opening shape can take, and what it means for a documented scope: whether what was modelled
    /// falls within what a record documents.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <c>Covers(modelled, documented)</c> is True when the modelled value is the documented one or
    /// a kind of it (hollowcore is a kind of precast concrete, which is a kind of concrete);
    /// Indeterminate when the modelled value is broader than the documented one (a model that says
    /// only "concrete" may or may not be the precast the record documents) or either side is not
    /// established; and False for values of different kinds.
    /// </para>
    /// <para>
    /// The relation is worked out here, once, so that the classifier that narrows a reading and
    /// the criteria that compare a reading with a record agree on it.
    /// </para>
    /// </remarks>
    public static class ConstructionTaxonomy {
        /// <summary>
        /// Each finer construction mapped to the broader ones it is a kind of. A construction with
        /// no entry is a root. Blockwork of aerated concrete is both blockwork and aerated concrete, a
        /// beam-and-block floor both concrete and masonry, and a concrete slab on a composite metal
        /// deck both concrete and a composite floor.
        /// </summary>
        private static readonly Dictionary<HostMaterialFamily, HostMaterialFamily[]> Broader =
            new Dictionary<HostMaterialFamily, HostMaterialFamily[]> {
                // Concrete, 10 to 20.
                { HostMaterialFamily.ReinforcedConcrete, new[] { HostMaterialFamily.Concrete } },
                { HostMaterialFamily.PrecastConcrete, new[] { HostMaterialFamily.Concrete } },
                { HostMaterialFamily.PrestressedConcrete, new[] { HostMaterialFamily.PrecastConcrete } },
                { HostMaterialFamily.PostTensionedConcrete, new[] { HostMaterialFamily.ReinforcedConcrete } },
                { HostMaterialFamily.DenseConcrete, new[] { HostMaterialFamily.Concrete } },
                { HostMaterialFamily.LightweightConcrete, new[] { HostMaterialFamily.Concrete } },
                { HostMaterialFamily.HollowcorePrecastConcrete, new[] { HostMaterialFamily.PrecastConcrete } },
                { HostMaterialFamily.CompositeMetalDeckConcrete, new[] { HostMaterialFamily.Concrete, HostMaterialFamily.CompositeFloor } },
                { HostMaterialFamily.ConcreteBeamAndBlock, new[] { HostMaterialFamily.Concrete, HostMaterialFamily.Masonry } },
                { HostMaterialFamily.ConcreteSoffit, new[] { HostMaterialFamily.Concrete } },
                { HostMaterialFamily.ConcreteWithPlasterboardLining, new[] { HostMaterialFamily.Concrete } },

                // Blockwork and brickwork, 25 to 34.
                { HostMaterialFamily.Blockwork, new[] { HostMaterialFamily.Masonry } },
                { HostMaterialFamily.Brickwork, new[] { HostMaterialFamily.Masonry } },
                { HostMaterialFamily.DenseConcreteBlockwork, new[] { HostMaterialFamily.Blockwork } },
                { HostMaterialFamily.LightweightConcreteBlockwork, new[] { HostMaterialFamily.Blockwork } },
                { HostMaterialFamily.CalciumSilicateBlockwork, new[] { HostMaterialFamily.Blockwork } },
                { HostMaterialFamily.GypsumBlockwork, new[] { HostMaterialFamily.Blockwork } },
                { HostMaterialFamily.HollowBlockwork, new[] { HostMaterialFamily.Blockwork } },
                { HostMaterialFamily.AutoclavedAeratedConcreteBlockwork, new[] { HostMaterialFamily.Blockwork, HostMaterialFamily.AeratedConcrete } },
                { HostMaterialFamily.ClayBrickwork, new[] { HostMaterialFamily.Brickwork } },
                { HostMaterialFamily.HollowClayBrickwork, new[] { HostMaterialFamily.ClayBrickwork } },

                // Boards and ceilings, 35 to 39.
                { HostMaterialFamily.FireRatedPlasterboard, new[] { HostMaterialFamily.Plasterboard } },
                { HostMaterialFamily.SuspendedPlasterboardCeiling, new[] { HostMaterialFamily.Plasterboard } },

                // Timber, 40 to 47.
                { HostMaterialFamily.TimberStudPlasterboard, new[] { HostMaterialFamily.TimberFrame } },
                { HostMaterialFamily.TimberJoistsAndDeck, new[] { HostMaterialFamily.TimberFrame } },

                // Metal deck and roofing, 50 to 54.
                { HostMaterialFamily.ProfiledMetalDeck, new[] { HostMaterialFamily.SteelDeck } },
                { HostMaterialFamily.SteelStructureWithMetalDeck, new[] { HostMaterialFamily.SteelFrame, HostMaterialFamily.SteelDeck } },
                { HostMaterialFamily.StandingSeamMetalRoof, new[] { HostMaterialFamily.MetalRoofPanel } },

                // Composite and envelope, 60 on.
                { HostMaterialFamily.CompositeSandwichPanel, new[] { HostMaterialFamily.Composite } },
            };

        /// <summary>
        /// The constructions that are rigid substrates in themselves: masonry, concrete and aerated
        /// concrete, and the stud wall built to be rigid. Everything that is a kind of one of them is
        /// rigid too. A frame, a board and a lining are not.
        /// </summary>
        private static readonly HostMaterialFamily[] RigidRoots = {
            HostMaterialFamily.Masonry,
            HostMaterialFamily.Concrete,
            HostMaterialFamily.AeratedConcrete,
            HostMaterialFamily.RigidPlasterboardStud,
        };

        /// <summary>Whether a modelled construction falls within a documented one.</summary>
        public static Trilean Covers(HostMaterialFamily modelled, HostMaterialFamily documented) {
            if (modelled == HostMaterialFamily.Unknown || documented == HostMaterialFamily.Unknown) {
                return Trilean.Indeterminate;
            }
            // "None of the above" twice does not say the two are the same construction.
            if (modelled == HostMaterialFamily.Other && documented == HostMaterialFamily.Other) {
                return Trilean.Indeterminate;
            }
            if (modelled == documented || IsAKindOf(modelled, documented)) {
                return Trilean.True;
            }
            return IsAKindOf(documented, modelled) ? Trilean.Indeterminate : Trilean.False;
        }

        /// <summary>Whether a modelled service material falls within a documented one.</summary>
        public static Trilean Covers(ServiceMaterial modelled, ServiceMaterial documented) {
            if (modelled == ServiceMaterial.Unknown || documented == ServiceMaterial.Unknown) {
                return Trilean.Indeterminate;
            }
            if (modelled == documented || MaterialKinship.IsAKindOf(modelled, documented)) {
                return Trilean.True;
            }
            return MaterialKinship.IsAKindOf(documented, modelled) ? Trilean.Indeterminate : Trilean.False;
        }

        /// <summary>
        /// Whether a modelled opening shape falls within a documented one. The shapes are not kinds
        /// of one another: only the same shape is covered.
        /// </summary>
        public static Trilean Covers(OpeningShape modelled, OpeningShape documented) {
            if (modelled == OpeningShape.Unknown || documented == OpeningShape.Unknown) {
                return Trilean.Indeterminate;
            }
            if (modelled == OpeningShape.Other && documented == OpeningShape.Other) {
                return Trilean.Indeterminate;
            }
            return modelled == documented ? Trilean.True : Trilean.False;
        }

        /// <summary>
        /// True when the construction is a rigid substrate: masonry, concrete, aerated concrete or a
        /// rigid stud wall, or a kind of one of them.
        /// </summary>
        public static bool IsRigid(HostMaterialFamily family) {
            foreach (HostMaterialFamily root in RigidRoots) {
                if (family == root || IsAKindOf(family, root)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The constructions worth offering for a host of this kind, broad families first. Empty for
        /// a kind that narrows nothing (Unknown, Other), which the caller reads as "offer them all".
        /// </summary>
        public static IReadOnlyList<HostMaterialFamily> OfferedFor(HostKind kind) {
            return HostOffers.TryGetValue(kind, out HostMaterialFamily[] offered)
                ? offered
                : Array.Empty<HostMaterialFamily>();
        }

        /// <summary>
        /// The materials worth offering for a service of this type. Empty for a type that narrows
        /// nothing (Unknown, GenericMep, Blank), which the caller reads as "offer them all".
        /// </summary>
        public static IReadOnlyList<ServiceMaterial> OfferedFor(ServiceType type) {
            return ServiceOffers.TryGetValue(type, out ServiceMaterial[] offered)
                ? offered
                : Array.Empty<ServiceMaterial>();
        }

        /// <summary>
        /// True when <paramref name="specific"/> is a strictly finer kind of <paramref name="broad"/>,
        /// directly or through a broader construction in between.
        /// </summary>
        private static bool IsAKindOf(HostMaterialFamily specific, HostMaterialFamily broad) {
            var seen = new HashSet<HostMaterialFamily>();
            var pending = new Stack<HostMaterialFamily>();
            pending.Push(specific);
            while (pending.Count > 0) {
                HostMaterialFamily at = pending.Pop();
                // The map has no cycles; the set only keeps a shared ancestor from being walked twice.
                if (!seen.Add(at) || !Broader.TryGetValue(at, out HostMaterialFamily[] parents)) {
                    continue;
                }
                foreach (HostMaterialFamily parent in parents) {
                    if (parent == broad) {
                        return true;
                    }
                    pending.Push(parent);
                }
            }
            return false;
        }

        private static readonly Dictionary<HostKind, HostMaterialFamily[]> HostOffers =
            new Dictionary<HostKind, HostMaterialFamily[]> {
                {
                    HostKind.Wall, new[] {
                        HostMaterialFamily.Masonry, HostMaterialFamily.Concrete, HostMaterialFamily.AeratedConcrete,
                        HostMaterialFamily.RigidPlasterboardStud, HostMaterialFamily.FlexiblePlasterboardStud,
                        HostMaterialFamily.TimberFrame, HostMaterialFamily.SteelFrame, HostMaterialFamily.Composite,
                        HostMaterialFamily.ReinforcedConcrete, HostMaterialFamily.PrecastConcrete,
                        HostMaterialFamily.DenseConcrete, HostMaterialFamily.LightweightConcrete,
                        HostMaterialFamily.ConcreteWithPlasterboardLining,
                        HostMaterialFamily.Blockwork, HostMaterialFamily.Brickwork,
                        HostMaterialFamily.DenseConcreteBlockwork, HostMaterialFamily.LightweightConcreteBlockwork,
                        HostMaterialFamily.AutoclavedAeratedConcreteBlockwork, HostMaterialFamily.CalciumSilicateBlockwork,
                        HostMaterialFamily.GypsumBlockwork, HostMaterialFamily.HollowBlockwork,
                        HostMaterialFamily.ClayBrickwork, HostMaterialFamily.HollowClayBrickwork,
                        HostMaterialFamily.Plasterboard, HostMaterialFamily.FireRatedPlasterboard,
                        HostMaterialFamily.CalciumSilicateBoard,
                        HostMaterialFamily.TimberStudPlasterboard, HostMaterialFamily.CltMassTimber,
                        HostMaterialFamily.PlywoodOsb,
                        HostMaterialFamily.CompositeSandwichPanel, HostMaterialFamily.CurtainWall,
                        HostMaterialFamily.Other,
                    }
                },
                {
                    HostKind.Floor, new[] {
                        HostMaterialFamily.Concrete, HostMaterialFamily.AeratedConcrete, HostMaterialFamily.TimberFrame,
                        HostMaterialFamily.SteelFrame, HostMaterialFamily.Composite,
                        HostMaterialFamily.ReinforcedConcrete, HostMaterialFamily.PrecastConcrete,
                        HostMaterialFamily.PrestressedConcrete, HostMaterialFamily.PostTensionedConcrete,
                        HostMaterialFamily.DenseConcrete, HostMaterialFamily.LightweightConcrete,
                        HostMaterialFamily.HollowcorePrecastConcrete, HostMaterialFamily.CompositeMetalDeckConcrete,
                        HostMaterialFamily.ConcreteBeamAndBlock, HostMaterialFamily.ConcreteWithPlasterboardLining,
                        HostMaterialFamily.CltMassTimber, HostMaterialFamily.TimberJoistsAndDeck,
                        HostMaterialFamily.PlywoodOsb,
                        HostMaterialFamily.SteelDeck, HostMaterialFamily.ProfiledMetalDeck,
                        HostMaterialFamily.SteelStructureWithMetalDeck, HostMaterialFamily.CompositeFloor,
                        HostMaterialFamily.Other,
                    }
                },
                {
                    HostKind.Roof, new[] {
                        HostMaterialFamily.Concrete, HostMaterialFamily.TimberFrame, HostMaterialFamily.SteelFrame,
                        HostMaterialFamily.Composite,
                        HostMaterialFamily.ReinforcedConcrete, HostMaterialFamily.PrecastConcrete,
                        HostMaterialFamily.HollowcorePrecastConcrete, HostMaterialFamily.CompositeMetalDeckConcrete,
                        HostMaterialFamily.CltMassTimber, HostMaterialFamily.TimberJoistsAndDeck,
                        HostMaterialFamily.PlywoodOsb,
                        HostMaterialFamily.SteelDeck, HostMaterialFamily.ProfiledMetalDeck,
                        HostMaterialFamily.SteelStructureWithMetalDeck, HostMaterialFamily.MetalRoofPanel,
                        HostMaterialFamily.StandingSeamMetalRoof,
                        HostMaterialFamily.CompositeSandwichPanel, HostMaterialFamily.BuiltUpRoof,
                        HostMaterialFamily.Other,
                    }
                },
                {
                    HostKind.Ceiling, new[] {
                        HostMaterialFamily.Plasterboard, HostMaterialFamily.FireRatedPlasterboard,
                        HostMaterialFamily.SuspendedPlasterboardCeiling, HostMaterialFamily.SuspendedMineralFibreCeiling,
                        HostMaterialFamily.CalciumSilicateBoard, HostMaterialFamily.ConcreteSoffit,
                        HostMaterialFamily.TimberFrame, HostMaterialFamily.SteelFrame,
                        HostMaterialFamily.Other,
                    }
                },
                {
                    HostKind.StructuralFraming, new[] {
                        HostMaterialFamily.Concrete, HostMaterialFamily.SteelFrame, HostMaterialFamily.TimberFrame,
                        HostMaterialFamily.ReinforcedConcrete, HostMaterialFamily.PrecastConcrete,
                        HostMaterialFamily.PrestressedConcrete, HostMaterialFamily.PostTensionedConcrete,
                        HostMaterialFamily.CltMassTimber,
                        HostMaterialFamily.Other,
                    }
                },
            };

        private static readonly ServiceMaterial[] PlasticPipeMaterials = {
            ServiceMaterial.GenericPlastic, ServiceMaterial.Pvc, ServiceMaterial.UPvc, ServiceMaterial.CPvc,
            ServiceMaterial.Pe, ServiceMaterial.Hdpe, ServiceMaterial.Pex, ServiceMaterial.Pp, ServiceMaterial.Abs,
            ServiceMaterial.Pvdf, ServiceMaterial.Polybutylene, ServiceMaterial.FlexiblePlastic,
        };

        private static readonly Dictionary<ServiceType, ServiceMaterial[]> ServiceOffers =
            new Dictionary<ServiceType, ServiceMaterial[]> {
                {
                    ServiceType.Pipe, Join(new[] {
                        ServiceMaterial.Steel, ServiceMaterial.MildCarbonSteel, ServiceMaterial.StainlessSteel,
                        ServiceMaterial.GalvanisedSteel, ServiceMaterial.CastIron, ServiceMaterial.Copper,
                        ServiceMaterial.Brass, ServiceMaterial.Lead, ServiceMaterial.Aluminium,
                        ServiceMaterial.MultiLayerComposite, ServiceMaterial.FibreCement,
                        ServiceMaterial.VitrifiedClay, ServiceMaterial.Glass,
                    }, PlasticPipeMaterials)
                },
                {
                    ServiceType.Duct, new[] {
                        ServiceMaterial.Steel, ServiceMaterial.GalvanisedSteel, ServiceMaterial.StainlessSteel,
                        ServiceMaterial.MildCarbonSteel, ServiceMaterial.Aluminium, ServiceMaterial.FibreCement,
                        ServiceMaterial.GenericPlastic, ServiceMaterial.Pvc, ServiceMaterial.Pp,
                        ServiceMaterial.FlexiblePlastic,
                    }
                },
                {
                    ServiceType.Conduit, new[] {
                        ServiceMaterial.Steel, ServiceMaterial.GalvanisedSteel, ServiceMaterial.StainlessSteel,
                        ServiceMaterial.Aluminium, ServiceMaterial.GenericPlastic, ServiceMaterial.Pvc,
                        ServiceMaterial.UPvc, ServiceMaterial.Pe, ServiceMaterial.Hdpe, ServiceMaterial.FlexiblePlastic,
                    }
                },
                {
                    ServiceType.CableTray, new[] {
                        ServiceMaterial.Steel, ServiceMaterial.GalvanisedSteel, ServiceMaterial.StainlessSteel,
                        ServiceMaterial.Aluminium, ServiceMaterial.GenericPlastic, ServiceMaterial.Pvc,
                    }
                },
                {
                    ServiceType.Trunking, new[] {
                        ServiceMaterial.Steel, ServiceMaterial.GalvanisedSteel, ServiceMaterial.StainlessSteel,
                        ServiceMaterial.Aluminium, ServiceMaterial.GenericPlastic, ServiceMaterial.Pvc,
                        ServiceMaterial.UPvc,
                    }
                },
                {
                    ServiceType.Busbar, new[] {
                        ServiceMaterial.Copper, ServiceMaterial.Aluminium, ServiceMaterial.Steel,
                    }
                },
                {
                    ServiceType.Damper, new[] {
                        ServiceMaterial.Steel, ServiceMaterial.GalvanisedSteel, ServiceMaterial.StainlessSteel,
                    }
                },
                {
                    ServiceType.Cable, new[] {
                        ServiceMaterial.Copper, ServiceMaterial.Aluminium,
                    }
                },
            };

        private static ServiceMaterial[] Join(ServiceMaterial[] first, ServiceMaterial[] second) {
            var joined = new ServiceMaterial[first.Length + second.Length];
            first.CopyTo(joined, 0);
            second.CopyTo(joined, first.Length);
            return joined;
        }
    }
}
