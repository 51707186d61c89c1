using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// The clear distance from a service to each edge of its opening, in the opening's own frame.
    /// A positive side is room inside the opening; a negative side is how far the service crosses
    /// that edge.
    /// </summary>
    public sealed class ClearanceProfile {
        /// <summary>Creates the profile.</summary>
        /// <param name="left">The clear distance to the left edge.</param>
        /// <param name="right">The clear distance to the right edge.</param>
        /// <param name="bottom">The clear distance to the bottom edge.</param>
        /// <param name="top">The clear distance to the top edge.</param>
        /// <param name="provenance">How the distances were obtained; null reads as unknown.</param>
        public ClearanceProfile(Length left, Length right, Length bottom, Length top, ValueProvenance? provenance) {
            Left = left;
            Right = right;
            Bottom = bottom;
            Top = top;
            Provenance = provenance ?? ValueProvenance.Unknown;
        }

        /// <summary>The clear distance to the left edge.</summary>
        public Length Left { get; }

        /// <summary>The clear distance to the right edge.</summary>
        public Length Right { get; }

        /// <summary>The clear distance to the bottom edge.</summary>
        public Length Bottom { get; }

        /// <summary>The clear distance to the top edge.</summary>
        public Length Top { get; }

        /// <summary>How the distances were obtained.</summary>
        public ValueProvenance Provenance { get; }

        /// <summary>The smallest of the four sides.</summary>
        public Length Minimum {
            get {
                Length minimum = Left;
                if (Right < minimum) minimum = Right;
                if (Bottom < minimum) minimum = Bottom;
                if (Top < minimum) minimum = Top;
                return minimum;
            }
        }

        /// <summary>
        /// The edge the smallest side belongs to, in words ("left", "right", "bottom", "top"). On a
        /// tie the first of those, in that order, is named.
        /// </summary>
        public string TightestSide {
            get {
                Length minimum = Minimum;
                if (Left == minimum) return "left";
                if (Right == minimum) return "right";
                if (Bottom == minimum) return "bottom";
                return "top";
            }
        }

        /// <summary>
        /// True when the service lies wholly inside the opening: no side is negative. A service
        /// touching an edge, at zero, is still contained.
        /// </summary>
        public bool IsContained => Minimum.Millimetres >= 0d;
    }
}
