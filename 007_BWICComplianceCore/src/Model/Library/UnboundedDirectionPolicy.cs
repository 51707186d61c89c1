namespace BWICCompliance.Core.Model.Library {
    /// <summary>What a limit left open in one direction means.</summary>
    public enum UnboundedDirectionPolicy {
        /// <summary>
        /// ReviewRequired is first, so an unset policy does not treat an open limit as free.
        /// </summary>
        ReviewRequired,
        NoConstraint
    }
}
