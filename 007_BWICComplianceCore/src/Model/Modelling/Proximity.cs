namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// How far an opening is from the things a tested system may set a distance to: the free edge
    /// of its wall, the nearest door or window, and the slab. A figure that was never measured is
    /// null.
    /// </summary>
    public sealed class Proximity {
        /// <summary>Creates the set of figures; any of them may be null for not measured.</summary>
        public Proximity(ProximityFigure? freeEdge, ProximityFigure? doorOrWindow, ProximityFigure? slab) {
            FreeEdge = freeEdge;
            DoorOrWindow = doorOrWindow;
            Slab = slab;
        }

        /// <summary>The distance to the free edge of the construction, or null when not measured.</summary>
        public ProximityFigure? FreeEdge { get; }

        /// <summary>The distance to the nearest door or window, or null when not measured.</summary>
        public ProximityFigure? DoorOrWindow { get; }

        /// <summary>The distance to the slab, or null when not measured.</summary>
        public ProximityFigure? Slab { get; }
    }
}
