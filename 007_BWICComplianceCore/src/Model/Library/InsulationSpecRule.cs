using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// What a tested system's documentation says about insulation on one service: whether it is
    /// required, permitted or not permitted, of which kind, how thick, and how continuous through the
    /// opening.
    /// </summary>
    public sealed class InsulationSpecRule {
        /// <param name="id">The rule's id, unique within the library.</param>
        /// <param name="requirement">Whether the tested construction takes insulation.</param>
        /// <param name="kind">The kind of insulation, or null when the document names none.</param>
        /// <param name="thickness">The documented insulation thickness range, in millimetres.</param>
        /// <param name="continuity">How the insulation runs through the opening.</param>
        /// <param name="notes">Anything the document adds.</param>
        /// <param name="kindDetail">The document's own words for the kind, where the kind alone does not carry them.</param>
        public InsulationSpecRule(
            string id, InsulationRequirement requirement, InsulationKind? kind, BoundedSpec thickness,
            InsulationContinuity continuity, string notes, string kindDetail = null) {
            Id = id;
            Requirement = requirement;
            Kind = kind;
            ThicknessMillimetres = thickness;
            Continuity = continuity;
            Notes = notes;
            KindDetail = kindDetail;
        }

        /// <summary>The rule's id, unique within the library.</summary>
        public string Id { get; }

        /// <summary>Whether the tested construction takes insulation; Unstated is not "not insulated".</summary>
        public InsulationRequirement Requirement { get; }

        /// <summary>The kind of insulation, or null when the document names none.</summary>
        public InsulationKind? Kind { get; }

        /// <summary>The document's own words for the kind, or null.</summary>
        public string KindDetail { get; }

        /// <summary>The documented insulation thickness range, in millimetres.</summary>
        public BoundedSpec ThicknessMillimetres { get; }

        /// <summary>How the insulation runs through the opening.</summary>
        public InsulationContinuity Continuity { get; }

        /// <summary>Anything the document adds, or null.</summary>
        public string Notes { get; }

        /// <summary>The same rule under another id, for a record saved beside the one it was copied from.</summary>
        public InsulationSpecRule WithId(string id) => new InsulationSpecRule(
            id, Requirement, Kind, ThicknessMillimetres, Continuity, Notes, KindDetail);
    }
}
