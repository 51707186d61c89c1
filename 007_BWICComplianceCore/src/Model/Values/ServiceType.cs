namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// What kind of service passes through an opening.
    /// </summary>
    public enum ServiceType {
        /// <summary>
        /// Unknown is first, so an unset type never claims one.
        /// </summary>
        Unknown,
        Pipe,
        Duct,
        CableTray,
        Conduit,
        Cable,
        Busbar,
        Trunking,
        /// <summary>A fire or smoke damper set in the opening.</summary>
        Damper,
        /// <summary>An MEP element of no more definite type.</summary>
        GenericMep,
        /// <summary>No service at all: the opening is sealed blank.</summary>
        Blank
    }
}
