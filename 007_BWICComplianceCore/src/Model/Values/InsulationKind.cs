namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// What a service's insulation is made of. None is an affirmative absence; Unknown says
    /// nothing either way.
    /// </summary>
    public enum InsulationKind {
        /// <summary>
        /// Unknown is first, so an unset kind never claims insulation or its absence.
        /// </summary>
        Unknown,
        /// <summary>Stated as not insulated.</summary>
        None,
        /// <summary>Mineral wool: rock, stone or glass wool.</summary>
        MineralWool,
        /// <summary>Phenolic foam.</summary>
        Phenolic,
        /// <summary>Elastomeric (nitrile rubber) foam.</summary>
        Elastomeric,
        /// <summary>Polyisocyanurate foam.</summary>
        Pir,
        /// <summary>Polyurethane foam.</summary>
        Pur,
        /// <summary>A named kind that is none of the above.</summary>
        Other
    }
}
