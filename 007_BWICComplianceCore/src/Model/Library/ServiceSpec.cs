using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// One penetrating service a tested system was tested with: its type, material and form, the
    /// documented size ranges, how many may share an opening, the clearance kept between services and
    /// what the documentation says about insulation on it.
    /// </summary>
    public sealed class ServiceSpec {
        /// <param name="id">The row's id, unique within the library.</param>
        /// <param name="serviceType">Pipe, duct, cable tray and so on.</param>
        /// <param name="material">What the service is made of.</param>
        /// <param name="formFactor">The shape of its cross-section.</param>
        /// <param name="outerDiameter">The documented outside diameter range, in millimetres.</param>
        /// <param name="width">The documented width range, in millimetres.</param>
        /// <param name="height">The documented height range, in millimetres.</param>
        /// <param name="wallThickness">The documented wall thickness range, in millimetres.</param>
        /// <param name="maxServicesPerOpening">How many services of this kind one opening may carry, or null when the document does not say.</param>
        /// <param name="insulation">The insulation rules for this service; null is read as none.</param>
        /// <param name="materialDetail">The document's own words for the material, where the material alone does not carry them.</param>
        /// <param name="notes">Anything the document adds about the service.</param>
        /// <param name="serviceSeparationMillimetres">The documented distance kept between services, in millimetres.</param>
        public ServiceSpec(
            string id, ServiceType serviceType, ServiceMaterial material, ServiceFormFactor formFactor,
            BoundedSpec outerDiameter, BoundedSpec width, BoundedSpec height, BoundedSpec wallThickness,
            int? maxServicesPerOpening, IReadOnlyList<InsulationSpecRule> insulation,
            string materialDetail, string notes, BoundedSpec serviceSeparationMillimetres) {
            Id = id;
            ServiceType = serviceType;
            Material = material;
            FormFactor = formFactor;
            OuterDiameterMillimetres = outerDiameter;
            WidthMillimetres = width;
            HeightMillimetres = height;
            WallThicknessMillimetres = wallThickness;
            MaxServicesPerOpening = maxServicesPerOpening;
            // Copied, so a caller that keeps building its list cannot change the record afterwards.
            Insulation = insulation == null
                ? (IReadOnlyList<InsulationSpecRule>)Array.Empty<InsulationSpecRule>()
                : new List<InsulationSpecRule>(insulation).AsReadOnly();
            MaterialDetail = materialDetail;
            Notes = notes;
            ServiceSeparationMillimetres = serviceSeparationMillimetres;
        }

        /// <summary>The row's id, unique within the library.</summary>
        public string Id { get; }

        /// <summary>Pipe, duct, cable tray and so on; Unknown when the document does not say.</summary>
        public ServiceType ServiceType { get; }

        /// <summary>What the service is made of; Unknown when the document does not say.</summary>
        public ServiceMaterial Material { get; }

        /// <summary>The document's own words for the material, or null.</summary>
        public string MaterialDetail { get; }

        /// <summary>The shape of the service's cross-section.</summary>
        public ServiceFormFactor FormFactor { get; }

        /// <summary>The documented outside diameter range, in millimetres.</summary>
        public BoundedSpec OuterDiameterMillimetres { get; }

        /// <summary>The documented width range, in millimetres.</summary>
        public BoundedSpec WidthMillimetres { get; }

        /// <summary>The documented height range, in millimetres.</summary>
        public BoundedSpec HeightMillimetres { get; }

        /// <summary>The documented wall thickness range, in millimetres.</summary>
        public BoundedSpec WallThicknessMillimetres { get; }

        /// <summary>The documented distance kept between services, in millimetres.</summary>
        public BoundedSpec ServiceSeparationMillimetres { get; }

        /// <summary>How many services one opening may carry, or null when the document does not say.</summary>
        public int? MaxServicesPerOpening { get; }

        /// <summary>The insulation rules for this service, never null; empty when the document says nothing.</summary>
        public IReadOnlyList<InsulationSpecRule> Insulation { get; }

        /// <summary>Anything the document adds about the service, or null.</summary>
        public string Notes { get; }
    }
}
