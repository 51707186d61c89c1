using BWICCompliance.Core.Model.Modelling;

namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// One host construction a tested system was tested in: the kind of element, its material, its
    /// rigidity, the thickness range and the fire rating the documentation requires of it.
    /// </summary>
    public sealed class HostSpec {
        /// <param name="id">The row's id, unique within the library.</param>
        /// <param name="hostKind">Wall, floor and so on.</param>
        /// <param name="materialFamily">What the host is made of.</param>
        /// <param name="rigidity">Whether the system suits rigid substrates, flexible ones, or either.</param>
        /// <param name="thickness">The documented thickness range, in millimetres.</param>
        /// <param name="requiredFireRatingText">The fire rating as the document writes it, for example "EI 60".</param>
        /// <param name="notes">Anything the document adds about the host.</param>
        /// <param name="materialFamilyDetail">The document's own words for the material, where the family alone does not carry them.</param>
        public HostSpec(
            string id, HostKind hostKind, HostMaterialFamily materialFamily, RigidityClass rigidity,
            BoundedSpec thickness, string requiredFireRatingText, string notes,
            string materialFamilyDetail = null) {
            Id = id;
            HostKind = hostKind;
            MaterialFamily = materialFamily;
            Rigidity = rigidity;
            ThicknessMillimetres = thickness;
            RequiredFireRatingText = requiredFireRatingText;
            Notes = notes;
            MaterialFamilyDetail = materialFamilyDetail;
        }

        /// <summary>The row's id, unique within the library.</summary>
        public string Id { get; }

        /// <summary>Wall, floor and so on; Unknown when the document does not say.</summary>
        public HostKind HostKind { get; }

        /// <summary>What the host is made of; Unknown when the document does not say.</summary>
        public HostMaterialFamily MaterialFamily { get; }

        /// <summary>The document's own words for the material, or null.</summary>
        public string MaterialFamilyDetail { get; }

        /// <summary>Whether the system suits rigid substrates, flexible ones, or either; Unstated when the document does not say.</summary>
        public RigidityClass Rigidity { get; }

        /// <summary>The documented thickness range, in millimetres.</summary>
        public BoundedSpec ThicknessMillimetres { get; }

        /// <summary>The fire rating as the document writes it, or null when it states none.</summary>
        public string RequiredFireRatingText { get; }

        /// <summary>Anything the document adds about the host, or null.</summary>
        public string Notes { get; }

        /// <summary>The same host under another id, for a record saved beside the one it was copied from.</summary>
        public HostSpec WithId(string id) => new HostSpec(
            id, HostKind, MaterialFamily, Rigidity, ThicknessMillimetres, RequiredFireRatingText, Notes, MaterialFamilyDetail);
    }
}
