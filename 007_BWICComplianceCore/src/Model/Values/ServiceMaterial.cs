namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// What a service is made of. The names are written into settings files, so they do not
    /// change; a new material is added at the end.
    /// </summary>
    public enum ServiceMaterial {
        /// <summary>
        /// Unknown is first, so an unset material is never read as one.
        /// </summary>
        Unknown,
        Steel,
        /// <summary>Mild or carbon steel, a kind of <see cref="Steel"/>.</summary>
        MildCarbonSteel,
        StainlessSteel,
        GalvanisedSteel,
        CastIron,
        Copper,
        Brass,
        Lead,
        Aluminium,
        /// <summary>Polyvinyl chloride.</summary>
        Pvc,
        /// <summary>Unplasticised PVC (PVC-U).</summary>
        UPvc,
        /// <summary>Chlorinated PVC (PVC-C).</summary>
        CPvc,
        /// <summary>Polyethylene.</summary>
        Pe,
        /// <summary>High-density polyethylene, a kind of <see cref="Pe"/>.</summary>
        Hdpe,
        /// <summary>Cross-linked polyethylene (PE-X).</summary>
        Pex,
        /// <summary>Polypropylene.</summary>
        Pp,
        /// <summary>Acrylonitrile butadiene styrene.</summary>
        Abs,
        /// <summary>Polyvinylidene fluoride.</summary>
        Pvdf,
        Polybutylene,
        /// <summary>Multilayer composite pipe, such as PEX-AL-PEX.</summary>
        MultiLayerComposite,
        /// <summary>A plastic whose kind is not stated.</summary>
        GenericPlastic,
        /// <summary>A flexible plastic hose or conduit.</summary>
        FlexiblePlastic,
        FibreCement,
        VitrifiedClay,
        Glass
    }
}
