using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// The opening a tested system was tested in: its shape, its size ranges, the gaps and clearances
    /// around the services, its distances to edges, other openings and slabs, and how full it may be.
    /// </summary>
    public sealed class OpeningSpec {
        /// <param name="shape">The shape of the opening.</param>
        /// <param name="width">The documented width range, in millimetres.</param>
        /// <param name="height">The documented height range, in millimetres.</param>
        /// <param name="diameter">The documented diameter range, in millimetres.</param>
        /// <param name="annularGap">The documented gap between service and opening edge, in millimetres.</param>
        /// <param name="maxPercentageFill">The largest share of the opening the services may fill, as a fraction in (0, 1], or null.</param>
        /// <param name="notes">Anything the document adds about the opening.</param>
        /// <param name="minimumClearance">The documented clearance from the services to the opening edge, in millimetres.</param>
        /// <param name="openingSeparation">The documented distance to the next opening, in millimetres.</param>
        /// <param name="distanceToWallEdge">The documented distance to a free edge of the host, in millimetres.</param>
        /// <param name="distanceToOpenings">The documented distance to other openings in the host, such as doors and windows, in millimetres.</param>
        /// <param name="distanceToSlab">The documented distance to a slab, in millimetres.</param>
        public OpeningSpec(
            OpeningShape shape, BoundedSpec width, BoundedSpec height, BoundedSpec diameter,
            BoundedSpec annularGap, double? maxPercentageFill, string notes,
            BoundedSpec minimumClearance = default(BoundedSpec), BoundedSpec openingSeparation = default(BoundedSpec),
            BoundedSpec distanceToWallEdge = default(BoundedSpec), BoundedSpec distanceToOpenings = default(BoundedSpec),
            BoundedSpec distanceToSlab = default(BoundedSpec)) {
            Shape = shape;
            WidthMillimetres = width;
            HeightMillimetres = height;
            DiameterMillimetres = diameter;
            AnnularGapMillimetres = annularGap;
            MaxPercentageFill = maxPercentageFill;
            Notes = notes;
            MinimumClearanceMillimetres = minimumClearance;
            OpeningSeparationMillimetres = openingSeparation;
            DistanceToWallEdgeMillimetres = distanceToWallEdge;
            DistanceToOpeningsMillimetres = distanceToOpenings;
            DistanceToSlabMillimetres = distanceToSlab;
        }

        /// <summary>
        /// An opening the documentation says nothing about: unknown shape, no limit in any dimension,
        /// no fill limit. What a record carries when it states no opening at all.
        /// </summary>
        public static OpeningSpec Unstated { get; } = new OpeningSpec(
            OpeningShape.Unknown, BoundedSpec.Unbounded, BoundedSpec.Unbounded, BoundedSpec.Unbounded,
            BoundedSpec.Unbounded, null, null);

        /// <summary>The shape of the opening; Unknown when the document does not say.</summary>
        public OpeningShape Shape { get; }

        /// <summary>The documented width range, in millimetres.</summary>
        public BoundedSpec WidthMillimetres { get; }

        /// <summary>The documented height range, in millimetres.</summary>
        public BoundedSpec HeightMillimetres { get; }

        /// <summary>The documented diameter range, in millimetres.</summary>
        public BoundedSpec DiameterMillimetres { get; }

        /// <summary>The documented gap between service and opening edge, in millimetres.</summary>
        public BoundedSpec AnnularGapMillimetres { get; }

        /// <summary>The documented clearance from the services to the opening edge, in millimetres.</summary>
        public BoundedSpec MinimumClearanceMillimetres { get; }

        /// <summary>The documented distance to the next opening, in millimetres.</summary>
        public BoundedSpec OpeningSeparationMillimetres { get; }

        /// <summary>The documented distance to a free edge of the host, in millimetres.</summary>
        public BoundedSpec DistanceToWallEdgeMillimetres { get; }

        /// <summary>The documented distance to other openings in the host, such as doors and windows, in millimetres.</summary>
        public BoundedSpec DistanceToOpeningsMillimetres { get; }

        /// <summary>The documented distance to a slab, in millimetres.</summary>
        public BoundedSpec DistanceToSlabMillimetres { get; }

        /// <summary>
        /// The largest share of the opening the services may fill, as a fraction in (0, 1] (0.6 is
        /// 60%), or null when the document states none.
        /// </summary>
        public double? MaxPercentageFill { get; }

        /// <summary>Anything the document adds about the opening, or null.</summary>
        public string Notes { get; }
    }
}
