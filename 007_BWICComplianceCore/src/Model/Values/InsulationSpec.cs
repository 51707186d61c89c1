using System;

namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// A service's insulation as the model states it: what it is, how thick, and whether it
    /// carries on through the opening.
    /// </summary>
    public sealed class InsulationSpec {
        /// <summary>Creates the record.</summary>
        /// <param name="kind">What the insulation is made of.</param>
        /// <param name="materialName">The model's own name for it, or null.</param>
        /// <param name="thickness">Its thickness, or null where the model does not state one.</param>
        /// <param name="continuity">Whether it runs through the opening.</param>
        /// <param name="provenance">Where the record came from.</param>
        /// <param name="coversTheWholeService">True when the model states the whole length of the
        /// service is insulated, as a fabrication part's own insulation is.</param>
        public InsulationSpec(
            InsulationKind kind,
            string? materialName,
            Length? thickness,
            InsulationContinuity continuity,
            ValueProvenance provenance,
            bool coversTheWholeService) {
            Kind = kind;
            MaterialName = materialName;
            Thickness = thickness;
            Continuity = continuity;
            Provenance = provenance ?? ValueProvenance.Unknown;
            CoversTheWholeService = coversTheWholeService;
        }

        /// <summary>What the insulation is made of.</summary>
        public InsulationKind Kind { get; }

        /// <summary>The model's own name for the insulation, or null.</summary>
        public string? MaterialName { get; }

        /// <summary>The thickness, or null where the model does not state it.</summary>
        public Length? Thickness { get; }

        /// <summary>Whether the insulation runs through the opening.</summary>
        public InsulationContinuity Continuity { get; }

        /// <summary>Where the record came from.</summary>
        public ValueProvenance Provenance { get; }

        /// <summary>True when the model states the whole length of the service is insulated.</summary>
        public bool CoversTheWholeService { get; }
    }
}
