namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// The cross-section a service presents where it passes through an opening.
    /// </summary>
    public enum ServiceFormFactor {
        /// <summary>
        /// Unknown is first, so an unset section never claims a shape.
        /// </summary>
        Unknown,
        /// <summary>A round section: pipe, round duct, conduit, cable.</summary>
        Circular,
        /// <summary>A rectangular closed section: duct, trunking, busbar.</summary>
        Rectangular,
        /// <summary>An open solid-bottom tray.</summary>
        OpenTrough,
        /// <summary>A ladder tray.</summary>
        Ladder,
        /// <summary>A wire basket tray.</summary>
        Basket,
        /// <summary>Cables held in cleats.</summary>
        Cleat,
        /// <summary>A bundle of loose cables.</summary>
        Bundle
    }
}
