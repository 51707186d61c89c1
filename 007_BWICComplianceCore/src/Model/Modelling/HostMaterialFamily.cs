namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// The material family of a host construction. The broad groupings come first, the finer
    /// families after them.
    /// </summary>
    public enum HostMaterialFamily {
        /// <summary>
        /// Unknown is first, so an unset family is never read as a material.
        /// </summary>
        Unknown,
        Masonry,
        Concrete,
        AeratedConcrete,
        RigidPlasterboardStud,
        FlexiblePlasterboardStud,
        TimberFrame,
        SteelFrame,
        /// <summary>Sandwich/composite panel.</summary>
        Composite,
        /// <summary>
        /// Fine families start at fixed numbers in groups of ten, leaving gaps so a family can be
        /// added inside its group without renumbering stored values.
        /// </summary>
        ReinforcedConcrete = 10,
        PrecastConcrete = 11,
        PrestressedConcrete = 12,
        PostTensionedConcrete = 13,
        DenseConcrete = 14,
        LightweightConcrete = 15,
        HollowcorePrecastConcrete = 16,
        CompositeMetalDeckConcrete = 17,
        ConcreteBeamAndBlock = 18,
        ConcreteSoffit = 19,
        ConcreteWithPlasterboardLining = 20,
        /// <summary>
        /// Blockwork and brickwork take 25 to 34; 21 to 24 are left free.
        /// </summary>
        DenseConcreteBlockwork = 25,
        LightweightConcreteBlockwork = 26,
        ClayBrickwork = 27,
        CalciumSilicateBlockwork = 28,
        GypsumBlockwork = 29,
        Blockwork = 30,
        Brickwork = 31,
        /// <summary>Hollow/cellular block.</summary>
        HollowBlockwork = 32,
        /// <summary>Hollow/cellular clay block or brick.</summary>
        HollowClayBrickwork = 33,
        /// <summary>Aircrete blockwork.</summary>
        AutoclavedAeratedConcreteBlockwork = 34,
        /// <summary>
        /// Boards and ceilings run 35 to 39.
        /// </summary>
        Plasterboard = 35,
        /// <summary>Fire-resistant plasterboard.</summary>
        FireRatedPlasterboard = 36,
        SuspendedPlasterboardCeiling = 37,
        /// <summary>Suspended ceiling faced with mineral fibre tile or lay-in board.</summary>
        SuspendedMineralFibreCeiling = 38,
        /// <summary>Flat or profiled calcium silicate board, used as standalone fire protection or as cladding over a structural host.</summary>
        CalciumSilicateBoard = 39,
        /// <summary>
        /// Timber runs 40 to 47.
        /// </summary>
        TimberStudPlasterboard = 40,
        /// <summary>Cross-laminated timber.</summary>
        CltMassTimber = 45,
        /// <summary>Softwood floor joists with a board deck.</summary>
        TimberJoistsAndDeck = 46,
        PlywoodOsb = 47,
        /// <summary>
        /// Metal deck and roofing run 50 to 54.
        /// </summary>
        SteelDeck = 50,
        /// <summary>Flat or profiled decking without the supporting structure.</summary>
        ProfiledMetalDeck = 51,
        SteelStructureWithMetalDeck = 52,
        MetalRoofPanel = 53,
        /// <summary>Flat-profile standing seam; the profiled standing seam remains MetalRoofPanel.</summary>
        StandingSeamMetalRoof = 54,
        /// <summary>
        /// Composite and envelope families start at 60.
        /// </summary>
        CompositeSandwichPanel = 60,
        CompositeFloor = 61,
        BuiltUpRoof = 62,
        CurtainWall = 63,
        /// <summary>
        /// Other is 99 in step with HostKind.Other and HostKind's own numbering.
        /// </summary>
        Other = 99
    }
}
