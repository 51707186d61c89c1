namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// The shape of an opening through a construction.
    /// </summary>
    public enum OpeningShape {
        /// <summary>
        /// Unknown is first, so an unset shape never claims one.
        /// </summary>
        Unknown,
        /// <summary>A round hole, sized by its diameter.</summary>
        Circular,
        /// <summary>A rectangular hole, sized by its width and height.</summary>
        Rectangular,
        /// <summary>A long, narrow rectangular hole.</summary>
        Slotted,
        /// <summary>A stated shape that is none of the above.</summary>
        Other
    }
}
