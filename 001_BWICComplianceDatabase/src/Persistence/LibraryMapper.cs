/*
 * Converts a tested system, a manufacturer and a product into persistence rows for writing, and
 * rebuilds the model objects from those rows for reading. On write, the system's child collections
 * are walked in model order. A child with no id gets a fallback built from its parent's id and its
 * 1-based position. On read, every stored enum text goes through a strict parser that throws on
 * any blank or unknown name instead of guessing. Range columns come from BoundedSpec's Minimum and
 * Maximum and go back through BoundedSpec.Create. The class keeps no state, so its methods need no
 * particular call order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Database.Persistence
{
    /// <summary>
    /// Turns the Core library model into the stored rows and back. Enums are stored by member name,
    /// which is the text the schema's CHECK lists hold; bounded ranges become Min/Max column pairs.
    /// </summary>
    /// <remarks>
    /// What the model derives is not stored as its own truth: a demo record is known by its demo
    /// label, and a manufacturer's approval belongs to the project (its approved manufacturer list),
    /// not to the library file, so neither is read back from a column.
    /// </remarks>
    internal static class LibraryMapper
    {
        // ---- model to rows ----

        /// <summary>
        /// The stored shape of <paramref name="system"/>, stamped as created and last modified by
        /// <paramref name="createdBy"/> at <paramref name="now"/>. Its content hash is computed here,
        /// and every cited document travels with its link so the caller can upsert it.
        /// </summary>
        public static TestedSystemRow ToRow(TestedSystem system, string createdBy, DateTimeOffset now)
        {
            // A null system fails here, before any row or hash is built, so the caller never
            // receives a half-filled row.
            if (system == null)
            {
                throw new ArgumentNullException(nameof(system));
            }

            // CreatedUtc and LastModifiedUtc both take the same now, so every row built here reads
            // as if it were created and last changed in the same instant.
            var row = new TestedSystemRow
            {
                Id = system.Id,
                ManufacturerId = system.ManufacturerId,
                SystemReference = system.SystemReference,
                Title = system.Title,
                EvidenceBasis = system.EvidenceBasis.ToString(),
                DataProvenance = system.DataProvenance.ToString(),
                LifecycleState = system.LifecycleState.ToString(),
                Classification = system.Classification,
                Scope = system.Scope.ToString(),
                Revision = system.Revision,
                SupersedesId = system.SupersedesId,
                ContentHash = TestedSystemHash.Compute(system),
                ValidFrom = system.ValidFrom,
                ValidTo = system.ValidTo,
                IsDemoData = system.IsDemoData,
                Notes = system.Notes,
                CreatedUtc = now,
                LastModifiedUtc = now,
                // CreatedBy is NOT NULL in the schema, so an unknown author is stored as empty.
                CreatedBy = createdBy ?? string.Empty,
            };

            // Child ids are the stored keys. A child built without one gets the same positional id a
            // data pack would give it (X-H1, X-S1-I1, ...); ids are not part of the content hash.
            int index = 0;
            // Host fallback ids are the system id, "-H" and the position, so the second host
            // without an id in system "X" becomes "X-H2".
            foreach (var host in system.HostSpecs)
            {
                // The counter is raised before it is used, so numbering starts at 1, not 0.
                index++;
                row.HostSpecs.Add(new HostSpecRow
                {
                    Id = IdOr(host.Id, system.Id + "-H" + Number(index)),
                    TestedSystemId = system.Id,
                    HostKind = host.HostKind.ToString(),
                    MaterialFamily = host.MaterialFamily.ToString(),
                    MaterialFamilyDetail = host.MaterialFamilyDetail,
                    Rigidity = host.Rigidity.ToString(),
                    MinThicknessMm = host.ThicknessMillimetres.Minimum,
                    MaxThicknessMm = host.ThicknessMillimetres.Maximum,
                    RequiredFireRating = host.RequiredFireRatingText,
                    Notes = host.Notes,
                });
            }

            // The counter is reset for each collection, so hosts, services, requirements and
            // documents each number from 1 with their own letter.
            index = 0;
            foreach (var service in system.ServiceSpecs)
            {
                index++;
                // The service row is held in a variable because its insulation rules below need
                // its resolved Id for their own keys and foreign key.
                var serviceRow = new ServiceSpecRow
                {
                    Id = IdOr(service.Id, system.Id + "-S" + Number(index)),
                    TestedSystemId = system.Id,
                    ServiceType = service.ServiceType.ToString(),
                    ServiceMaterial = service.Material.ToString(),
                    MaterialDetail = service.MaterialDetail,
                    FormFactor = service.FormFactor.ToString(),
                    MinOuterDiameterMm = service.OuterDiameterMillimetres.Minimum,
                    MaxOuterDiameterMm = service.OuterDiameterMillimetres.Maximum,
                    MinWidthMm = service.WidthMillimetres.Minimum,
                    MaxWidthMm = service.WidthMillimetres.Maximum,
                    MinHeightMm = service.HeightMillimetres.Minimum,
                    MaxHeightMm = service.HeightMillimetres.Maximum,
                    MinWallThicknessMm = service.WallThicknessMillimetres.Minimum,
                    MaxWallThicknessMm = service.WallThicknessMillimetres.Maximum,
                    MinServiceSeparationMm = service.ServiceSeparationMillimetres.Minimum,
                    MaxServiceSeparationMm = service.ServiceSeparationMillimetres.Maximum,
                    MaxServicesPerOpening = service.MaxServicesPerOpening,
                    Notes = service.Notes,
                };

                // Rules take their fallback from serviceRow.Id, not from the model's id. A service
                // without an id therefore still gives its rules a stable key: the first unnamed
                // rule of the third unnamed service of "X" becomes "X-S3-I1".
                int rule = 0;
                foreach (var insulation in service.Insulation)
                {
                    rule++;
                    // Kind is optional, so an absent kind is stored as null rather than as a
                    // member name, and reading treats null as no kind.
                    serviceRow.Insulation.Add(new InsulationSpecRuleRow
                    {
                        Id = IdOr(insulation.Id, serviceRow.Id + "-I" + Number(rule)),
                        ServiceSpecId = serviceRow.Id,
                        Requirement = insulation.Requirement.ToString(),
                        InsulationKind = insulation.Kind.HasValue ? insulation.Kind.Value.ToString() : null,
                        KindDetail = insulation.KindDetail,
                        MinThicknessMm = insulation.ThicknessMillimetres.Minimum,
                        MaxThicknessMm = insulation.ThicknessMillimetres.Maximum,
                        Continuity = insulation.Continuity.ToString(),
                        Notes = insulation.Notes,
                    });
                }

                row.ServiceSpecs.Add(serviceRow);
            }

            // The opening row is keyed only by the system id and gets no positional fallback id
            // like the other children do.
            row.OpeningSpec = ToRow(system.Id, system.OpeningSpec);

            index = 0;
            foreach (var requirement in system.InstallationRequirements)
            {
                index++;
                // Requirement fallback ids follow the same pattern with "-R", so the first unnamed
                // requirement of "X" is "X-R1".
                row.InstallationRequirements.Add(new InstallationRequirementRow
                {
                    Id = IdOr(requirement.Id, system.Id + "-R" + Number(index)),
                    TestedSystemId = system.Id,
                    Category = requirement.Category.ToString(),
                    Requirement = requirement.Requirement,
                    IsMandatory = requirement.IsMandatory,
                    Notes = requirement.Notes,
                });
            }

            index = 0;
            foreach (var document in system.Evidence)
            {
                index++;
                // The link row copies documentRow.Id, so the link and its document agree even when
                // the "-E" fallback was used. The document row itself is carried in Document.
                var documentRow = ToRow(document, system.Id + "-E" + Number(index));
                row.Evidence.Add(new TestedSystemEvidenceRow
                {
                    TestedSystemId = system.Id,
                    EvidenceDocumentId = documentRow.Id,
                    Document = documentRow,
                });
            }

            // Products are written as bare link rows in ProductIds order, and an id listed twice
            // gives two link rows.
            foreach (var productId in system.ProductIds)
            {
                row.Products.Add(new TestedSystemProductRow
                {
                    TestedSystemId = system.Id,
                    ProductId = productId,
                });
            }

            // A system without a verification writes no verification row, and reading such a
            // system gives back a null record.
            if (system.Verification != null)
            {
                row.Verifications.Add(new VerificationRecordRow
                {
                    Id = system.Verification.Id,
                    TestedSystemId = system.Id,
                    ReviewerUserId = system.Verification.ReviewerUserId,
                    Decision = system.Verification.Decision.ToString(),
                    DecidedUtc = system.Verification.DecidedUtc,
                    SnapshotHash = system.Verification.SnapshotHash,
                    Comments = system.Verification.Comments,
                });
            }

            return row;
        }

        public static ManufacturerRow ToRow(Manufacturer manufacturer)
        {
            if (manufacturer == null)
            {
                throw new ArgumentNullException(nameof(manufacturer));
            }

            return new ManufacturerRow
            {
                Id = manufacturer.Id,
                Name = manufacturer.Name,
                CountryCode = manufacturer.CountryCode,
                Website = manufacturer.Website,
                IsDemoData = manufacturer.IsDemoData,
            };
        }

        /// <summary>
        /// A null product throws. IsDemoData is written but not read back, and on read isExtracted
        /// is always false.
        /// </summary>
        public static ProductRow ToRow(Product product)
        {
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            return new ProductRow
            {
                Id = product.Id,
                ManufacturerId = product.ManufacturerId,
                Name = product.Name,
                ProductCode = product.ProductCode,
                ProductForm = product.ProductForm,
                TechnicalDataUrl = product.TechnicalDataUrl,
                IsDemoData = product.IsDemoData,
            };
        }

        /// <summary>
        /// Every range becomes a Min/Max column pair. MaxPercentageFill is a single value, so it
        /// has no Min column. Clearance columns read MinMinimum/MaxMinimum because the range being
        /// stored is itself the minimum clearance.
        /// </summary>
        private static OpeningSpecRow ToRow(string systemId, OpeningSpec opening)
        {
            return new OpeningSpecRow
            {
                TestedSystemId = systemId,
                Shape = opening.Shape.ToString(),
                MinWidthMm = opening.WidthMillimetres.Minimum,
                MaxWidthMm = opening.WidthMillimetres.Maximum,
                MinHeightMm = opening.HeightMillimetres.Minimum,
                MaxHeightMm = opening.HeightMillimetres.Maximum,
                MinDiameterMm = opening.DiameterMillimetres.Minimum,
                MaxDiameterMm = opening.DiameterMillimetres.Maximum,
                MinAnnularGapMm = opening.AnnularGapMillimetres.Minimum,
                MaxAnnularGapMm = opening.AnnularGapMillimetres.Maximum,
                MinMinimumClearanceMm = opening.MinimumClearanceMillimetres.Minimum,
                MaxMinimumClearanceMm = opening.MinimumClearanceMillimetres.Maximum,
                MinOpeningSeparationMm = opening.OpeningSeparationMillimetres.Minimum,
                MaxOpeningSeparationMm = opening.OpeningSeparationMillimetres.Maximum,
                MinDistanceToWallEdgeMm = opening.DistanceToWallEdgeMillimetres.Minimum,
                MaxDistanceToWallEdgeMm = opening.DistanceToWallEdgeMillimetres.Maximum,
                MinDistanceToOpeningsMm = opening.DistanceToOpeningsMillimetres.Minimum,
                MaxDistanceToOpeningsMm = opening.DistanceToOpeningsMillimetres.Maximum,
                MinDistanceToSlabMm = opening.DistanceToSlabMillimetres.Minimum,
                MaxDistanceToSlabMm = opening.DistanceToSlabMillimetres.Maximum,
                MaxPercentageFill = opening.MaxPercentageFill,
                Notes = opening.Notes,
            };
        }

        /// <summary>
        /// Documents are the only child with an id fallback passed in by the caller, because the
        /// "-E" position is known only in the loop over Evidence.
        /// </summary>
        private static EvidenceDocumentRow ToRow(EvidenceDocument document, string fallbackId)
        {
            return new EvidenceDocumentRow
            {
                Id = IdOr(document.Id, fallbackId),
                DocumentName = document.DocumentName,
                DocumentType = document.DocumentType.ToString(),
                DocumentReference = document.DocumentReference,
                Revision = document.Revision,
                IssueDate = document.IssueDate,
                IssuingBody = document.IssuingBody,
                SourceUrl = document.SourceUrl,
                LocalFilePath = document.LocalFilePath,
                PageNumber = document.PageNumber,
                DrawingReference = document.DrawingReference,
                // The document's checksum is the stored document hash.
                DocumentHash = document.Checksum,
                Notes = document.Notes,
                IsDemoData = document.IsDemoData,
            };
        }

        // ---- rows to model ----

        /// <summary>
        /// The tested system <paramref name="row"/> stores. Its verification is the latest decision
        /// stored for it; a system with no opening row states no opening.
        /// </summary>
        public static TestedSystem ToDomain(TestedSystemRow row)
        {
            // Reading a null row throws rather than returning an empty system.
            if (row == null)
            {
                throw new ArgumentNullException(nameof(row));
            }

            // Each child collection is materialised with ToList in the row collection's order. A
            // bad enum in any child therefore throws here, before the system is constructed.
            var hosts = row.HostSpecs
                .Select(host => new HostSpec(
                    host.Id,
                    Parse<HostKind>(host.HostKind, "HostSpec.HostKind"),
                    Parse<HostMaterialFamily>(host.MaterialFamily, "HostSpec.MaterialFamily"),
                    Parse<RigidityClass>(host.Rigidity, "HostSpec.Rigidity"),
                    BoundedSpec.Create(host.MinThicknessMm, host.MaxThicknessMm),
                    host.RequiredFireRating,
                    host.Notes,
                    host.MaterialFamilyDetail))
                .ToList();

            // The constructor's argument order differs from the row's column order:
            // MaterialDetail, Notes and the separation range come after the insulation list. A new
            // field must be placed by the constructor's signature, not by column order.
            var services = row.ServiceSpecs
                .Select(service => new ServiceSpec(
                    service.Id,
                    Parse<ServiceType>(service.ServiceType, "ServiceSpec.ServiceType"),
                    Parse<ServiceMaterial>(service.ServiceMaterial, "ServiceSpec.ServiceMaterial"),
                    Parse<ServiceFormFactor>(service.FormFactor, "ServiceSpec.FormFactor"),
                    BoundedSpec.Create(service.MinOuterDiameterMm, service.MaxOuterDiameterMm),
                    BoundedSpec.Create(service.MinWidthMm, service.MaxWidthMm),
                    BoundedSpec.Create(service.MinHeightMm, service.MaxHeightMm),
                    BoundedSpec.Create(service.MinWallThicknessMm, service.MaxWallThicknessMm),
                    service.MaxServicesPerOpening,
                    service.Insulation
                        .Select(rule => new InsulationSpecRule(
                            rule.Id,
                            Parse<InsulationRequirement>(rule.Requirement, "InsulationSpecRule.Requirement"),
                            rule.InsulationKind == null
                                ? (InsulationKind?)null
                                : Parse<InsulationKind>(rule.InsulationKind, "InsulationSpecRule.InsulationKind"),
                            BoundedSpec.Create(rule.MinThicknessMm, rule.MaxThicknessMm),
                            Parse<InsulationContinuity>(rule.Continuity, "InsulationSpecRule.Continuity"),
                            rule.Notes,
                            rule.KindDetail))
                        .ToList(),
                    service.MaterialDetail,
                    service.Notes,
                    BoundedSpec.Create(service.MinServiceSeparationMm, service.MaxServiceSeparationMm)))
                .ToList();

            // Requirement categories go through the same strict parse, so an unknown category
            // stops the whole read.
            var requirements = row.InstallationRequirements
                .Select(requirement => new InstallationRequirement(
                    requirement.Id,
                    Parse<InstallationRequirementCategory>(requirement.Category, "InstallationRequirement.Category"),
                    requirement.Requirement,
                    requirement.IsMandatory,
                    requirement.Notes))
                .ToList();

            // A link with no Document row is not dropped. Missing turns it into a named
            // placeholder that keeps the stored document id.
            var evidence = row.Evidence
                .Select(link => link.Document != null
                    ? ToDomain(link.Document)
                    : Missing(link.EvidenceDocumentId))
                .ToList();

            // The latest decision is the one in force; a tie on time keeps the one stored last.
            VerificationRecordRow? latest = null;
            // For decisions stored at t=1, t=2 and then again t=2, the >= test lets the third
            // replace the second, so the last stored of the tied pair is kept.
            foreach (var verification in row.Verifications)
            {
                // The first row seen always seeds latest, so any non-empty Verifications gives a
                // record.
                if (latest == null || verification.DecidedUtc >= latest.DecidedUtc)
                {
                    latest = verification;
                }
            }

            // With no verification rows, record stays null. A decision text this build does not
            // know throws from Parse instead of being skipped.
            var record = latest == null
                ? null
                : new VerificationRecord(
                    latest.Id,
                    latest.ReviewerUserId,
                    Parse<VerificationDecision>(latest.Decision, "VerificationRecord.Decision"),
                    latest.DecidedUtc,
                    latest.SnapshotHash,
                    latest.Comments);

            // Scope is parsed once because it is passed twice: as the record's scope and as the
            // input to the global-lock flag below.
            var scope = Parse<LibraryScope>(row.Scope, "TestedSystem.Scope");

            // Arguments follow TestedSystem's constructor, not the row: Title comes before
            // EvidenceBasis, SystemReference after Revision, and DataProvenance after
            // Classification. Reorder with care, since several neighbours are strings and a swap
            // would still compile.
            return new TestedSystem(
                row.Id,
                row.ManufacturerId,
                row.Title,
                Parse<EvidenceBasis>(row.EvidenceBasis, "TestedSystem.EvidenceBasis"),
                Parse<LifecycleState>(row.LifecycleState, "TestedSystem.LifecycleState"),
                row.Revision,
                row.SystemReference,
                row.Classification,
                Parse<DataProvenance>(row.DataProvenance, "TestedSystem.DataProvenance"),
                // Shown to a reader only when the decision in force approved the record.
                record != null && record.Decision == VerificationDecision.Approved ? record.ReviewerUserId : null,
                row.Products.Select(product => product.ProductId).ToList(),
                hosts,
                services,
                row.OpeningSpec == null ? OpeningSpec.Unstated : ToDomain(row.OpeningSpec),
                requirements,
                evidence,
                record,
                scope,
                row.ValidFrom,
                row.ValidTo,
                // The global library ships with the product, so its records are locked to it.
                scope == LibraryScope.Global,
                row.Notes,
                row.SupersedesId);
        }

        /// <summary>
        /// The stored manufacturer. Approval is not a library fact (a project lists the
        /// manufacturers it approves), so a stored manufacturer reads as not approved.
        /// </summary>
        public static Manufacturer ToDomain(ManufacturerRow row)
        {
            // A null manufacturer row throws rather than returning null.
            if (row == null)
            {
                throw new ArgumentNullException(nameof(row));
            }

            // Only Id, Name, CountryCode and Website are read back; the row's IsDemoData is not
            // passed to the constructor.
            return new Manufacturer(row.Id, row.Name, row.CountryCode, row.Website, isApproved: false);
        }

        /// <summary>
        /// The stored product. The library keeps no column for how a product's details arrived, so
        /// it reads as not extracted.
        /// </summary>
        public static Product ToDomain(ProductRow row)
        {
            // A null product row throws rather than returning null.
            if (row == null)
            {
                throw new ArgumentNullException(nameof(row));
            }

            // The row's IsDemoData is not passed on, so the product comes back with only its
            // identity, names and data link.
            return new Product(
                row.Id, row.ManufacturerId, row.Name, row.ProductCode, row.ProductForm,
                row.TechnicalDataUrl, isExtracted: false);
        }

        /// <summary>
        /// MaxPercentageFill and Notes sit between the annular gap and the clearance ranges in this
        /// constructor, which is not the order the write side lists them.
        /// </summary>
        private static OpeningSpec ToDomain(OpeningSpecRow row)
        {
            return new OpeningSpec(
                Parse<OpeningShape>(row.Shape, "OpeningSpec.Shape"),
                BoundedSpec.Create(row.MinWidthMm, row.MaxWidthMm),
                BoundedSpec.Create(row.MinHeightMm, row.MaxHeightMm),
                BoundedSpec.Create(row.MinDiameterMm, row.MaxDiameterMm),
                BoundedSpec.Create(row.MinAnnularGapMm, row.MaxAnnularGapMm),
                row.MaxPercentageFill,
                row.Notes,
                BoundedSpec.Create(row.MinMinimumClearanceMm, row.MaxMinimumClearanceMm),
                BoundedSpec.Create(row.MinOpeningSeparationMm, row.MaxOpeningSeparationMm),
                BoundedSpec.Create(row.MinDistanceToWallEdgeMm, row.MaxDistanceToWallEdgeMm),
                BoundedSpec.Create(row.MinDistanceToOpeningsMm, row.MaxDistanceToOpeningsMm),
                BoundedSpec.Create(row.MinDistanceToSlabMm, row.MaxDistanceToSlabMm));
        }

        /// <summary>
        /// DocumentHash is read back into the checksum position, the reverse of the write side.
        /// LocalFilePath comes after DrawingReference here but before it on write, so the order
        /// follows the constructor.
        /// </summary>
        private static EvidenceDocument ToDomain(EvidenceDocumentRow row)
        {
            return new EvidenceDocument(
                row.Id,
                row.DocumentName,
                Parse<EvidenceDocumentType>(row.DocumentType, "EvidenceDocument.DocumentType"),
                row.DocumentReference,
                row.Revision,
                row.IssueDate,
                row.IssuingBody,
                row.SourceUrl,
                row.DocumentHash,
                row.PageNumber,
                row.DrawingReference,
                row.LocalFilePath,
                row.Notes,
                row.IsDemoData);
        }

        /// <summary>
        /// A link whose document row is gone. It stays on the record, named as missing, so the record
        /// no longer hashes as what was approved and is not matched on evidence nobody can find.
        /// </summary>
        private static EvidenceDocument Missing(string documentId)
        {
            // The placeholder keeps the document id, uses type Other and false for demo data, and
            // leaves every other field null. Its name embeds the id, so each missing document can
            // be told apart on screen.
            return new EvidenceDocument(
                documentId,
                "Missing document " + documentId + " (the library no longer holds it)",
                EvidenceDocumentType.Other,
                null, null, null, null, null, null, null, null, null, null, false);
        }

        // ---- shared ----

        /// <summary>
        /// The enum member a column names. A name this build does not know is refused rather than
        /// read as some other member, since a wrong value could change a compliance result.
        /// </summary>
        private static TEnum Parse<TEnum>(string text, string column)
            where TEnum : struct
        {
            // Enum.TryParse also accepts numeric text such as "7" and comma lists such as "A, B".
            // These can yield values that name no single member, and IsDefined rejects them. The
            // case must match exactly, and blank text fails before any parse is tried.
            if (!string.IsNullOrWhiteSpace(text)
                && Enum.TryParse(text, ignoreCase: false, out TEnum value)
                && Enum.IsDefined(typeof(TEnum), value))
            {
                return value;
            }

            // The message names the column and the offending text, so a failed read points at the
            // exact stored field.
            throw new InvalidOperationException(
                $"The library holds '{text}' in {column}, which this build does not recognise. " +
                "It may have been written by a newer version of BWIC Compliance.");
        }

        /// <summary>
        /// Whitespace-only ids count as missing, so " " is replaced by the fallback just as null or
        /// empty is.
        /// </summary>
        private static string IdOr(string id, string fallback)
        {
            return string.IsNullOrWhiteSpace(id) ? fallback : id;
        }

        /// <summary>
        /// Invariant culture keeps generated ids such as "X-S10" independent of the current
        /// culture.
        /// </summary>
        private static string Number(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
