namespace BWICCompliance.Core.Configuration {
    /// <summary>Which side of an opening a material name was found on.</summary>
    public enum MaterialSide {
        /// <summary>A layer or type of the wall, floor or roof the opening is cut through.</summary>
        Host,
        /// <summary>A pipe, duct, tray or other service passing through the opening.</summary>
        Service
    }
}
