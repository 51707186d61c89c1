using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// How far one opening is from the free edge of its wall, the nearest door or window, and the
    /// slab. Each distance is null when it was not found; the matching flag says whether a search
    /// that ran to completion found nothing there, which is an answer, unlike a search that failed.
    /// </summary>
    public sealed class ProximityMeasurement
    {
        public ProximityMeasurement(
            Length? toFreeEdge,
            bool hasNoFreeEdge,
            string? freeEdgeNote,
            Length? toDoorOrWindow,
            bool hasNoDoorOrWindow,
            string? doorNote,
            Length? toSlab,
            bool hasNoSlab,
            string? slabNote)
        {
            ToFreeEdge = toFreeEdge;
            HasNoFreeEdge = hasNoFreeEdge;
            FreeEdgeNote = freeEdgeNote;
            ToDoorOrWindow = toDoorOrWindow;
            HasNoDoorOrWindow = hasNoDoorOrWindow;
            DoorNote = doorNote;
            ToSlab = toSlab;
            HasNoSlab = hasNoSlab;
            SlabNote = slabNote;
        }

        /// <summary>The distance to the free edge of the host wall, or null.</summary>
        public Length? ToFreeEdge { get; }

        /// <summary>True when a completed search found no wall edge within range.</summary>
        public bool HasNoFreeEdge { get; }

        /// <summary>How the free-edge distance was found, or why it was not.</summary>
        public string? FreeEdgeNote { get; }

        /// <summary>The distance to the nearest door or window, or null.</summary>
        public Length? ToDoorOrWindow { get; }

        /// <summary>True when a completed search found no door or window within range.</summary>
        public bool HasNoDoorOrWindow { get; }

        /// <summary>How the door or window distance was found, or why it was not.</summary>
        public string? DoorNote { get; }

        /// <summary>The distance to the slab, or null.</summary>
        public Length? ToSlab { get; }

        /// <summary>True when a completed search found no slab within range.</summary>
        public bool HasNoSlab { get; }

        /// <summary>How the slab distance was found, or why it was not.</summary>
        public string? SlabNote { get; }
    }
}
