/*
 * Builds a fixed set of demonstration library records: one manufacturer, two products and four
 * tested systems, tied together by shared ids. BuildSystems gives each system its own values and
 * passes them to Demo, which fills the fields common to every system. Host and Service each build
 * one host or service spec, with unbounded limits, for Demo to hold. Each call constructs new
 * objects and arrays, so callers can alter what they receive without affecting later calls.
 */
using System.Collections.Generic;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// A small, clearly fictitious library for demonstration only.
    ///
    /// EVERYTHING IN HERE IS FAKE.
    /// Every name starts with <see cref="DemoLabel"/>, every technical
    /// reference is a placeholder, every record is left in draft and flagged
    /// for manual verification, and nothing carries a date.
    /// </summary>
    public static class DemoLibrary
    {
        /// <summary>
        /// Prefixes the manufacturer name, the product names, the system titles and the evidence
        /// document titles, so any of them shown alone still reads as demo data.
        /// </summary>
        public const string DemoLabel = "DEMO DATA — NOT FOR CONSTRUCTION";
        /// <summary>
        /// Fills the product reference, the system reference and classification, the evidence
        /// reference and the host's required fire rating text.
        /// </summary>
        public const string Placeholder = "PLACEHOLDER";

        /// <summary>
        /// The id "MFR-DEMO-001" is repeated in both products and in Demo's manufacturerId, so
        /// changing it here alone would leave every product and system pointing at a manufacturer
        /// that does not exist.
        /// </summary>
        public static Manufacturer BuildManufacturer()
        {
            return new Manufacturer(
                "MFR-DEMO-001",
                DemoLabel + " — Example Manufacturer",
                null, null, isApproved: true);
        }

        /// <summary>
        /// Both products belong to MFR-DEMO-001 and are marked as extracted. Demo lists only
        /// PRD-DEMO-001 in each system's productIds, so no system refers to the sealant.
        /// </summary>
        public static IReadOnlyList<Product> BuildProducts()
        {
            return new[]
            {
                new Product("PRD-DEMO-001", "MFR-DEMO-001",
                    DemoLabel + " — Example Collar", Placeholder,
                    "Collar", null, isExtracted: true),
                new Product("PRD-DEMO-002", "MFR-DEMO-001",
                    DemoLabel + " — Example Sealant", Placeholder,
                    "Sealant", null, isExtracted: true),
            };
        }

        /// <summary>
        /// Returns four systems: two on a tested basis, one classified and one certified. Each
        /// system has exactly one host and one service.
        /// </summary>
        public static IReadOnlyList<TestedSystem> BuildSystems()
        {
            // Each opening spec sets its four bounds to default(BoundedSpec), where Host and
            // Service use BoundedSpec.Unbounded instead. The fourth system is a blank opening, so
            // its service has an unknown material and a null detail.
            return new[]
            {
                Demo("TS-DEMO-0001", "Example plastic pipe arrangement, flexible wall",
                    EvidenceBasis.Tested, EvidenceDocumentType.TestReport,
                    new[] { Host("HS-DEMO-0001", HostKind.Wall, HostMaterialFamily.FlexiblePlasterboardStud, RigidityClass.Flexible) },
                    new[] { Service("SS-DEMO-0001", ServiceType.Pipe, ServiceMaterial.Pvc, "PVC", InsulationRequirement.NotPermitted) },
                    new OpeningSpec(OpeningShape.Circular, default(BoundedSpec), default(BoundedSpec),
                        default(BoundedSpec), default(BoundedSpec), null, "Demo record. No opening limits asserted.")),

                Demo("TS-DEMO-0002", "Example metallic pipe arrangement, rigid wall",
                    EvidenceBasis.Classified, EvidenceDocumentType.ClassificationReport,
                    new[] { Host("HS-DEMO-0002", HostKind.Wall, HostMaterialFamily.Masonry, RigidityClass.Rigid) },
                    new[] { Service("SS-DEMO-0002", ServiceType.Pipe, ServiceMaterial.Steel, "steel", InsulationRequirement.Permitted) },
                    new OpeningSpec(OpeningShape.Circular, default(BoundedSpec), default(BoundedSpec),
                        default(BoundedSpec), default(BoundedSpec), null, "Demo record. No opening limits asserted.")),

                Demo("TS-DEMO-0003", "Example cable tray arrangement, concrete floor",
                    EvidenceBasis.Certified, EvidenceDocumentType.ThirdPartyCertification,
                    new[] { Host("HS-DEMO-0003", HostKind.Floor, HostMaterialFamily.Concrete, RigidityClass.Rigid) },
                    new[] { Service("SS-DEMO-0003", ServiceType.CableTray, ServiceMaterial.GalvanisedSteel, "galvanised steel", InsulationRequirement.Unstated) },
                    new OpeningSpec(OpeningShape.Rectangular, default(BoundedSpec), default(BoundedSpec),
                        default(BoundedSpec), default(BoundedSpec), null, "Demo record. No opening limits asserted.")),

                Demo("TS-DEMO-0004", "Example blank opening arrangement, rigid wall",
                    EvidenceBasis.Tested, EvidenceDocumentType.TestReport,
                    new[] { Host("HS-DEMO-0004", HostKind.Wall, HostMaterialFamily.Masonry, RigidityClass.Rigid) },
                    new[] { Service("SS-DEMO-0004", ServiceType.Blank, ServiceMaterial.Unknown, null, InsulationRequirement.NotPermitted) },
                    new OpeningSpec(OpeningShape.Unknown, default(BoundedSpec), default(BoundedSpec),
                        default(BoundedSpec), default(BoundedSpec), null, "Demo record. A blank opening still needs a firestopping arrangement.")),
            };
        }

        /// <summary>
        /// Supplies everything that does not vary between demo systems: a Draft lifecycle state,
        /// version 1, manual provenance, no verifier, global scope, no validity window and a master
        /// lock.
        /// </summary>
        private static TestedSystem Demo(
            string id, string description, EvidenceBasis basis, EvidenceDocumentType documentType,
            IReadOnlyList<HostSpec> hosts, IReadOnlyList<ServiceSpec> services, OpeningSpec opening)
        {
            // The requirement and evidence ids are built from the system id, so TS-DEMO-0001 gives
            // IR-TS-DEMO-0001 and EV-TS-DEMO-0001. Because of this, system ids must stay unique or
            // these derived ids will collide. The title is DemoLabel, a dash, then the
            // description.
            return new TestedSystem(
                id,
                manufacturerId: "MFR-DEMO-001",
                title: DemoLabel + " — " + description,
                evidenceBasis: basis,                 // Tested / Classified / Certified
                lifecycleState: LifecycleState.Draft,          // never Approved: no evidence is authorised
                version: 1,
                systemReference: Placeholder,
                classification: Placeholder,
                dataProvenance: DataProvenance.Manual,
                verifiedBy: null,
                productIds: new[] { "PRD-DEMO-001" },
                hostSpecs: hosts,
                serviceSpecs: services,
                openingSpec: opening,
                installationRequirements: new[]
                {
                    new InstallationRequirement(
                        "IR-" + id,
                        InstallationRequirementCategory.Other,
                        "PLACEHOLDER — refer to the manufacturer's documentation.",
                        isMandatory: true),
                },
                evidence: new[]
                {
                    new EvidenceDocument(
                        "EV-" + id,
                        DemoLabel + " — no document attached",
                        documentType,
                        Placeholder,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        "Demo evidence placeholder. This is not a real report and cites nothing.",
                        true),
                },
                verification: null,
                scope: LibraryScope.Global,
                validFrom: null,
                validTo: null,
                isMasterLock: true,
                notes: "Demo record. Every technical value is a placeholder and nothing here is a statement about any real product.");
        }

        /// <summary>
        /// Builds a host spec from its identity and classification alone, with no thickness limit
        /// and no stated fire rating.
        /// </summary>
        private static HostSpec Host(
            string id, HostKind kind, HostMaterialFamily family, RigidityClass rigidity)
        {
            return new HostSpec(
                id, kind, family, rigidity,
                thickness: BoundedSpec.Unbounded,
                requiredFireRatingText: Placeholder,
                notes: "Demo record. No thickness or rating asserted.");
        }

        /// <summary>
        /// Builds a service spec from its type, material, descriptive detail and insulation stance.
        /// Every dimensional limit is left unbounded and the form factor is Unknown. The detail is
        /// passed through unchanged, so it may be null, as it is for the blank opening.
        /// </summary>
        private static ServiceSpec Service(
            string id, ServiceType serviceType, ServiceMaterial material, string detail,
            InsulationRequirement insulation)
        {
            // Holds exactly one insulation rule. Its id is the service id prefixed with "IN-", so
            // SS-DEMO-0002 gives IN-SS-DEMO-0002, and it carries the insulation requirement passed
            // in, with no kind, unbounded thickness and unknown continuity.
            return new ServiceSpec(
                id, serviceType, material,
                ServiceFormFactor.Unknown,
                BoundedSpec.Unbounded,
                BoundedSpec.Unbounded,
                BoundedSpec.Unbounded,
                BoundedSpec.Unbounded,
                1,
                new[]
                {
                    new InsulationSpecRule(
                        "IN-" + id, insulation,
                        kind: null,
                        thickness: BoundedSpec.Unbounded,
                        continuity: InsulationContinuity.Unknown,
                        notes: "Demo record. No insulation limits asserted."),
                },
                detail,
                "Demo record. No dimensional limits asserted.",
                default(BoundedSpec));
        }
    }
}
