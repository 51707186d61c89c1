namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// The two larger sides of a box: the face an opening presents, with its depth left out.
    /// </summary>
    public readonly struct FaceExtents {
        /// <summary>Creates the pair; the caller passes the larger side first.</summary>
        public FaceExtents(Length larger, Length smaller) {
            Larger = larger;
            Smaller = smaller;
        }

        /// <summary>The longest side of the box.</summary>
        public Length Larger { get; }

        /// <summary>The middle side of the box, the shorter side of its largest face.</summary>
        public Length Smaller { get; }
    }
}
