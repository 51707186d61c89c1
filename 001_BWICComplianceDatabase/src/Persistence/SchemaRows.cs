/*
 * Plain mutable row classes that mirror the library tables; they carry no behaviour. Within this
 * document, LibraryMapper.ToRow produces them and LibraryWriter consumes them. TestedSystemRow is
 * the aggregate: it holds its host, service, opening, installation, evidence, product and
 * verification rows. Those child rows point back to it through TestedSystemId, while insulation
 * rules point to their service through ServiceSpecId. Enum-like values such as LifecycleState,
 * Scope and HostKind are held as text. Each dimensional range is flattened into a pair of nullable
 * doubles, so either side can be absent.
 */
using System;
using System.Collections.Generic;

namespace BWICCompliance.Database.Persistence
{
    /// <summary>
    /// One tested system with all of its child rows attached, so it can be written as a unit. Seed
    /// inserts it through a single InsertSystem call after upserting its evidence documents. A
    /// newly constructed row starts with empty strings and empty collections rather than nulls.
    /// </summary>
    internal sealed class TestedSystemRow
    {
        public string Id { get; set; } = string.Empty;
        public string ManufacturerId { get; set; } = string.Empty;
        public string? SystemReference { get; set; }
        public string Title { get; set; } = string.Empty;
        public string EvidenceBasis { get; set; } = string.Empty;
        public string DataProvenance { get; set; } = string.Empty;
        public string LifecycleState { get; set; } = string.Empty;
        public string? Classification { get; set; }
        public string Scope { get; set; } = string.Empty;
        public int Revision { get; set; }
        public string? SupersedesId { get; set; }
        public string ContentHash { get; set; } = string.Empty;
        public DateTimeOffset? ValidFrom { get; set; }
        public DateTimeOffset? ValidTo { get; set; }
        /// <summary>
        /// IsDemoData is flagged separately on four row types: system, evidence document,
        /// manufacturer and product.
        /// </summary>
        public bool IsDemoData { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// Unlike ValidFrom and ValidTo, these timestamps are non-nullable and hold
        /// default(DateTimeOffset) until they are assigned.
        /// </summary>
        public DateTimeOffset CreatedUtc { get; set; }
        public DateTimeOffset LastModifiedUtc { get; set; }
        public string CreatedBy { get; set; } = string.Empty;
        public List<HostSpecRow> HostSpecs { get; set; } = new();
        public List<ServiceSpecRow> ServiceSpecs { get; set; } = new();
        /// <summary>
        /// A system has at most one opening spec, held as a single nullable row. Host and service
        /// specs, by contrast, are lists of rows with their own Id.
        /// </summary>
        public OpeningSpecRow? OpeningSpec { get; set; }
        public List<InstallationRequirementRow> InstallationRequirements { get; set; } = new();
        /// <summary>
        /// Each link may carry its full document. Seed upserts each non-null Document before
        /// inserting the system.
        /// </summary>
        public List<TestedSystemEvidenceRow> Evidence { get; set; } = new();
        public List<TestedSystemProductRow> Products { get; set; } = new();
        public List<VerificationRecordRow> Verifications { get; set; } = new();
    }

    /// <summary>
    /// One host construction, linked back to its system by TestedSystemId. Thickness is a nullable
    /// Min/Max pair, so a host can state only a minimum, only a maximum, both or neither.
    /// </summary>
    internal sealed class HostSpecRow
    {
        public string Id { get; set; } = string.Empty;
        public string TestedSystemId { get; set; } = string.Empty;
        public string HostKind { get; set; } = string.Empty;
        public string MaterialFamily { get; set; } = string.Empty;
        public string? MaterialFamilyDetail { get; set; }
        public string Rigidity { get; set; } = string.Empty;
        public double? MinThicknessMm { get; set; }
        public double? MaxThicknessMm { get; set; }
        public string? RequiredFireRating { get; set; }
        public string? Notes { get; set; }
    }

    /// <summary>
    /// One penetrating service. Each of its five dimensional ranges is a nullable Min/Max pair, and
    /// MaxServicesPerOpening is a single nullable cap with no matching minimum.
    /// </summary>
    internal sealed class ServiceSpecRow
    {
        public string Id { get; set; } = string.Empty;
        public string TestedSystemId { get; set; } = string.Empty;
        public string ServiceType { get; set; } = string.Empty;
        public string ServiceMaterial { get; set; } = string.Empty;
        public string? MaterialDetail { get; set; }
        public string FormFactor { get; set; } = string.Empty;
        public double? MinOuterDiameterMm { get; set; }
        public double? MaxOuterDiameterMm { get; set; }
        public double? MinWidthMm { get; set; }
        public double? MaxWidthMm { get; set; }
        public double? MinHeightMm { get; set; }
        public double? MaxHeightMm { get; set; }
        public double? MinWallThicknessMm { get; set; }
        public double? MaxWallThicknessMm { get; set; }
        public double? MinServiceSeparationMm { get; set; }
        public double? MaxServiceSeparationMm { get; set; }
        public int? MaxServicesPerOpening { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// Insulation rules hang off the service rather than the system.
        /// </summary>
        public List<InsulationSpecRuleRow> Insulation { get; set; } = new();
    }

    /// <summary>
    /// One insulation rule for a service, linked by ServiceSpecId. Requirement and Continuity are
    /// required text, while InsulationKind may be null.
    /// </summary>
    internal sealed class InsulationSpecRuleRow
    {
        public string Id { get; set; } = string.Empty;
        public string ServiceSpecId { get; set; } = string.Empty;
        public string Requirement { get; set; } = string.Empty;
        public string? InsulationKind { get; set; }
        public string? KindDetail { get; set; }
        public double? MinThicknessMm { get; set; }
        public double? MaxThicknessMm { get; set; }
        public string Continuity { get; set; } = string.Empty;
        public string? Notes { get; set; }
    }

    /// <summary>
    /// Has no Id of its own; TestedSystemId alone identifies it, matching the single OpeningSpec
    /// slot on TestedSystemRow. MaxPercentageFill is the only one-sided bound among its fields.
    /// </summary>
    internal sealed class OpeningSpecRow
    {
        public string TestedSystemId { get; set; } = string.Empty;
        public string Shape { get; set; } = string.Empty;
        public double? MinWidthMm { get; set; }
        public double? MaxWidthMm { get; set; }
        public double? MinHeightMm { get; set; }
        public double? MaxHeightMm { get; set; }
        public double? MinDiameterMm { get; set; }
        public double? MaxDiameterMm { get; set; }
        public double? MinAnnularGapMm { get; set; }
        public double? MaxAnnularGapMm { get; set; }
        public double? MinMinimumClearanceMm { get; set; }
        public double? MaxMinimumClearanceMm { get; set; }
        public double? MinOpeningSeparationMm { get; set; }
        public double? MaxOpeningSeparationMm { get; set; }
        public double? MinDistanceToWallEdgeMm { get; set; }
        public double? MaxDistanceToWallEdgeMm { get; set; }
        public double? MinDistanceToOpeningsMm { get; set; }
        public double? MaxDistanceToOpeningsMm { get; set; }
        public double? MinDistanceToSlabMm { get; set; }
        public double? MaxDistanceToSlabMm { get; set; }
        public double? MaxPercentageFill { get; set; }
        public string? Notes { get; set; }
    }

    /// <summary>
    /// IsMandatory defaults to false, so a requirement built without setting it reads as optional.
    /// </summary>
    internal sealed class InstallationRequirementRow
    {
        public string Id { get; set; } = string.Empty;
        public string TestedSystemId { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        public string Requirement { get; set; } = string.Empty;
        public bool IsMandatory { get; set; }
        public string? Notes { get; set; }
    }

    /// <summary>
    /// Carries no TestedSystemId. Documents stand alone and are joined to systems through
    /// TestedSystemEvidenceRow, so one document row can be referenced by several systems.
    /// </summary>
    internal sealed class EvidenceDocumentRow
    {
        public string Id { get; set; } = string.Empty;
        public string DocumentName { get; set; } = string.Empty;
        public string DocumentType { get; set; } = string.Empty;
        public string? DocumentReference { get; set; }
        public string? Revision { get; set; }
        public DateTimeOffset? IssueDate { get; set; }
        public string? IssuingBody { get; set; }
        public string? SourceUrl { get; set; }
        public string? LocalFilePath { get; set; }
        public int? PageNumber { get; set; }
        public string? DrawingReference { get; set; }
        public string? DocumentHash { get; set; }
        public string? Notes { get; set; }
        public bool IsDemoData { get; set; }
    }

    /// <summary>
    /// Link between a system and a document by id. Document is optional and, when set, lets the
    /// writer store the document itself alongside the link.
    /// </summary>
    internal sealed class TestedSystemEvidenceRow
    {
        public string TestedSystemId { get; set; } = string.Empty;
        public string EvidenceDocumentId { get; set; } = string.Empty;
        public EvidenceDocumentRow? Document { get; set; }
    }

    /// <summary>
    /// Many-to-many link from a system to a product by id; it has no fields beyond the two keys.
    /// </summary>
    internal sealed class TestedSystemProductRow
    {
        public string TestedSystemId { get; set; } = string.Empty;
        public string ProductId { get; set; } = string.Empty;
    }

    /// <summary>
    /// One reviewer decision on a system, collected in TestedSystemRow.Verifications. Decision is
    /// stored as text, and DecidedUtc is non-nullable.
    /// </summary>
    internal sealed class VerificationRecordRow
    {
        public string Id { get; set; } = string.Empty;
        public string TestedSystemId { get; set; } = string.Empty;
        public string ReviewerUserId { get; set; } = string.Empty;
        public string Decision { get; set; } = string.Empty;
        public DateTimeOffset DecidedUtc { get; set; }
        public string? Comments { get; set; }
        public string SnapshotHash { get; set; } = string.Empty;
    }

    internal sealed class ManufacturerRow
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string? CountryCode { get; set; }
        public string? Website { get; set; }
        public bool IsDemoData { get; set; }
    }

    /// <summary>
    /// Refers to its manufacturer by ManufacturerId, the same key that TestedSystemRow carries.
    /// </summary>
    internal sealed class ProductRow
    {
        public string Id { get; set; } = string.Empty;
        public string ManufacturerId { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string? ProductCode { get; set; }
        public string? ProductForm { get; set; }
        public string? TechnicalDataUrl { get; set; }
        public bool IsDemoData { get; set; }
    }

    /// <summary>
    /// Records a schema version together with the time and the name it was applied under.
    /// </summary>
    internal sealed class SchemaVersionRow
    {
        public int Version { get; set; }
        public DateTimeOffset AppliedUtc { get; set; }
        public string AppliedBy { get; set; } = string.Empty;
    }
}
