/*
 * Writes library rows through LibraryStore.Execute, always inside a transaction the caller
 * supplies. Values are bound as parameters through SqlValues. InsertSystem writes one tested
 * system row first, then its host specs, its service specs (each followed by its insulation
 * rules), an optional opening spec, installation requirements, evidence and product links, and
 * verifications. The remaining methods update a system's lifecycle state, delete a system, upsert
 * manufacturers, products and evidence documents with an update-then-insert pattern, and purge
 * demo rows. No method commits or rolls back, so a failure part way through leaves any partial
 * writes for the caller's transaction to undo.
 */
using System;
using System.Data.Common;

namespace BWICCompliance.Database.Persistence
{
    /// <summary>Row-level writes for the library. Kept apart so every SQL statement is reviewable in one place,
    /// with values bound as parameters rather than built into SQL strings.</summary>
    internal static class LibraryWriter
    {
        /// <summary>
        /// Every child row gets its TestedSystemId from row.Id, never from a field on the child
        /// itself. HostSpecs, ServiceSpecs, InstallationRequirements, Evidence, Products and
        /// Verifications are all enumerated with foreach, so each must be non-null, even when
        /// empty, or a NullReferenceException is thrown part way through the writes.
        /// </summary>
        public static void InsertSystem(LibraryStore store, DbTransaction transaction, TestedSystemRow row)
        {
            // Only store and row are checked; the transaction is handed to Execute as given.
            if (store == null) throw new ArgumentNullException("store");
            if (row == null) throw new ArgumentNullException("row");
            // The parent row is written before any child so that rows which refer to it by
            // TestedSystemId find it already present. This is a plain INSERT, unlike the INSERT OR
            // REPLACE used for the link tables further down.
            store.Execute(transaction, "INSERT INTO TestedSystem (Id, ManufacturerId, Title, SystemReference, EvidenceBasis, Classification, DataProvenance, LifecycleState, Revision, SupersedesId, Scope, ValidFrom, ValidTo, IsDemoData, Notes, ContentHash, CreatedUtc, CreatedBy, LastModifiedUtc) VALUES (@id, @manufacturer, @title, @reference, @basis, @classification, @provenance, @state, @revision, @supersedes, @scope, @validFrom, @validTo, @demo, @notes, @hash, @createdUtc, @createdBy, @modifiedUtc)",
                delegate(DbCommand command)
                {
                    SqlValues.Bind(command, "@id", row.Id);
                    SqlValues.Bind(command, "@manufacturer", row.ManufacturerId);
                    SqlValues.Bind(command, "@title", row.Title);
                    SqlValues.Bind(command, "@reference", row.SystemReference);
                    SqlValues.Bind(command, "@basis", row.EvidenceBasis);
                    SqlValues.Bind(command, "@classification", row.Classification);
                    SqlValues.Bind(command, "@provenance", row.DataProvenance);
                    SqlValues.Bind(command, "@state", row.LifecycleState);
                    // Revision is widened to long so the parameter carries a 64-bit integer, the
                    // width SQLite uses for integers.
                    SqlValues.Bind(command, "@revision", (long)row.Revision);
                    SqlValues.Bind(command, "@supersedes", row.SupersedesId);
                    SqlValues.Bind(command, "@scope", row.Scope);
                    // ValidFrom, ValidTo and the two audit times all go through BindTime, so every
                    // timestamp on this row is converted to stored form the same way.
                    SqlValues.BindTime(command, "@validFrom", row.ValidFrom);
                    SqlValues.BindTime(command, "@validTo", row.ValidTo);
                    // DeleteDemoData selects rows with IsDemoData = 1, so this flag decides
                    // whether the demo purge removes the system.
                    SqlValues.BindBool(command, "@demo", row.IsDemoData);
                    SqlValues.Bind(command, "@notes", row.Notes);
                    SqlValues.Bind(command, "@hash", row.ContentHash);
                    SqlValues.BindTime(command, "@createdUtc", row.CreatedUtc);
                    SqlValues.Bind(command, "@createdBy", row.CreatedBy);
                    SqlValues.BindTime(command, "@modifiedUtc", row.LastModifiedUtc);
                });

            // Host specs are written one statement each; an empty list writes nothing and is not
            // an error.
            foreach (HostSpecRow host in row.HostSpecs)
            {
                store.Execute(transaction, "INSERT INTO HostSpec (Id, TestedSystemId, HostKind, MaterialFamily, Rigidity, MinThicknessMm, MaxThicknessMm, RequiredFireRating, Notes, MaterialFamilyDetail) VALUES (@id, @system, @kind, @family, @rigidity, @min, @max, @rating, @notes, @detail)",
                    delegate(DbCommand command)
                    {
                        SqlValues.Bind(command, "@id", host.Id);
                        // The link is taken from the parent row, so a host spec always lands under
                        // the system being inserted.
                        SqlValues.Bind(command, "@system", row.Id);
                        SqlValues.Bind(command, "@kind", host.HostKind);
                        SqlValues.Bind(command, "@family", host.MaterialFamily);
                        SqlValues.Bind(command, "@rigidity", host.Rigidity);
                        SqlValues.Bind(command, "@min", host.MinThicknessMm);
                        SqlValues.Bind(command, "@max", host.MaxThicknessMm);
                        SqlValues.Bind(command, "@rating", host.RequiredFireRating);
                        SqlValues.Bind(command, "@notes", host.Notes);
                        SqlValues.Bind(command, "@detail", host.MaterialFamilyDetail);
                    });
            }

            // Each service spec is written and then immediately followed by its own insulation
            // rules, before the next service spec starts.
            foreach (ServiceSpecRow service in row.ServiceSpecs)
            {
                store.Execute(transaction, "INSERT INTO ServiceSpec (Id, TestedSystemId, ServiceType, ServiceMaterial, MaterialDetail, FormFactor, MinOuterDiameterMm, MaxOuterDiameterMm, MinWidthMm, MaxWidthMm, MinHeightMm, MaxHeightMm, MinWallThicknessMm, MaxWallThicknessMm, MinServiceSeparationMm, MaxServiceSeparationMm, MaxServicesPerOpening, Notes) VALUES (@id, @system, @type, @material, @detail, @form, @minOd, @maxOd, @minW, @maxW, @minH, @maxH, @minWall, @maxWall, @minSep, @maxSep, @maxServices, @notes)",
                    delegate(DbCommand command)
                    {
                        SqlValues.Bind(command, "@id", service.Id);
                        SqlValues.Bind(command, "@system", row.Id);
                        SqlValues.Bind(command, "@type", service.ServiceType);
                        SqlValues.Bind(command, "@material", service.ServiceMaterial);
                        SqlValues.Bind(command, "@detail", service.MaterialDetail);
                        SqlValues.Bind(command, "@form", service.FormFactor);
                        SqlValues.Bind(command, "@minOd", service.MinOuterDiameterMm);
                        SqlValues.Bind(command, "@maxOd", service.MaxOuterDiameterMm);
                        SqlValues.Bind(command, "@minW", service.MinWidthMm);
                        SqlValues.Bind(command, "@maxW", service.MaxWidthMm);
                        SqlValues.Bind(command, "@minH", service.MinHeightMm);
                        SqlValues.Bind(command, "@maxH", service.MaxHeightMm);
                        SqlValues.Bind(command, "@minWall", service.MinWallThicknessMm);
                        SqlValues.Bind(command, "@maxWall", service.MaxWallThicknessMm);
                        SqlValues.Bind(command, "@minSep", service.MinServiceSeparationMm);
                        SqlValues.Bind(command, "@maxSep", service.MaxServiceSeparationMm);
                        // A missing limit is bound as null rather than 0, and a present one is
                        // widened to long. For example, 3 binds as 3L, while no value leaves the
                        // column without a count.
                        SqlValues.Bind(command, "@maxServices", service.MaxServicesPerOpening.HasValue ? (object)(long)service.MaxServicesPerOpening.Value : null);
                        SqlValues.Bind(command, "@notes", service.Notes);
                    });

                // Rules are inserted after their service spec so that ServiceSpecId names a row
                // already written in this transaction.
                foreach (InsulationSpecRuleRow rule in service.Insulation)
                {
                    store.Execute(transaction, "INSERT INTO InsulationSpecRule (Id, ServiceSpecId, Requirement, InsulationKind, MinThicknessMm, MaxThicknessMm, Continuity, Notes, KindDetail) VALUES (@id, @spec, @requirement, @kind, @min, @max, @continuity, @notes, @detail)",
                        delegate(DbCommand command)
                        {
                            SqlValues.Bind(command, "@id", rule.Id);
                            // The rule's parent is the enclosing service spec's Id, so rules
                            // cannot be attached to another spec from here.
                            SqlValues.Bind(command, "@spec", service.Id);
                            SqlValues.Bind(command, "@requirement", rule.Requirement);
                            SqlValues.Bind(command, "@kind", rule.InsulationKind);
                            SqlValues.Bind(command, "@min", rule.MinThicknessMm);
                            SqlValues.Bind(command, "@max", rule.MaxThicknessMm);
                            SqlValues.Bind(command, "@continuity", rule.Continuity);
                            SqlValues.Bind(command, "@notes", rule.Notes);
                            SqlValues.Bind(command, "@detail", rule.KindDetail);
                        });
                }
            }

            // The opening spec is optional, and there is at most one per call. A null spec simply
            // skips this insert.
            if (row.OpeningSpec != null)
            {
                OpeningSpecRow opening = row.OpeningSpec;
                // This table has no Id column of its own; the row is identified only by
                // TestedSystemId.
                store.Execute(transaction, "INSERT INTO OpeningSpec (TestedSystemId, Shape, MinWidthMm, MaxWidthMm, MinHeightMm, MaxHeightMm, MinDiameterMm, MaxDiameterMm, MinAnnularGapMm, MaxAnnularGapMm, MinMinimumClearanceMm, MaxMinimumClearanceMm, MinOpeningSeparationMm, MaxOpeningSeparationMm, MinDistanceToWallEdgeMm, MaxDistanceToWallEdgeMm, MinDistanceToOpeningsMm, MaxDistanceToOpeningsMm, MinDistanceToSlabMm, MaxDistanceToSlabMm, MaxPercentageFill, Notes) VALUES (@system, @shape, @minW, @maxW, @minH, @maxH, @minD, @maxD, @minGap, @maxGap, @minClear, @maxClear, @minSep, @maxSep, @minEdge, @maxEdge, @minOpen, @maxOpen, @minSlab, @maxSlab, @fill, @notes)",
                    delegate(DbCommand command)
                    {
                        SqlValues.Bind(command, "@system", row.Id);
                        SqlValues.Bind(command, "@shape", opening.Shape);
                        SqlValues.Bind(command, "@minW", opening.MinWidthMm);
                        SqlValues.Bind(command, "@maxW", opening.MaxWidthMm);
                        SqlValues.Bind(command, "@minH", opening.MinHeightMm);
                        SqlValues.Bind(command, "@maxH", opening.MaxHeightMm);
                        SqlValues.Bind(command, "@minD", opening.MinDiameterMm);
                        SqlValues.Bind(command, "@maxD", opening.MaxDiameterMm);
                        SqlValues.Bind(command, "@minGap", opening.MinAnnularGapMm);
                        SqlValues.Bind(command, "@maxGap", opening.MaxAnnularGapMm);
                        SqlValues.Bind(command, "@minClear", opening.MinMinimumClearanceMm);
                        SqlValues.Bind(command, "@maxClear", opening.MaxMinimumClearanceMm);
                        SqlValues.Bind(command, "@minSep", opening.MinOpeningSeparationMm);
                        SqlValues.Bind(command, "@maxSep", opening.MaxOpeningSeparationMm);
                        SqlValues.Bind(command, "@minEdge", opening.MinDistanceToWallEdgeMm);
                        SqlValues.Bind(command, "@maxEdge", opening.MaxDistanceToWallEdgeMm);
                        SqlValues.Bind(command, "@minOpen", opening.MinDistanceToOpeningsMm);
                        SqlValues.Bind(command, "@maxOpen", opening.MaxDistanceToOpeningsMm);
                        SqlValues.Bind(command, "@minSlab", opening.MinDistanceToSlabMm);
                        SqlValues.Bind(command, "@maxSlab", opening.MaxDistanceToSlabMm);
                        SqlValues.Bind(command, "@fill", opening.MaxPercentageFill);
                        SqlValues.Bind(command, "@notes", opening.Notes);
                    });
            }

            // Installation requirements are written in list order, each under the parent system's
            // Id.
            foreach (InstallationRequirementRow requirement in row.InstallationRequirements)
            {
                store.Execute(transaction, "INSERT INTO InstallationRequirement (Id, TestedSystemId, Category, Requirement, IsMandatory, Notes) VALUES (@id, @system, @category, @requirement, @mandatory, @notes)",
                    delegate(DbCommand command)
                    {
                        SqlValues.Bind(command, "@id", requirement.Id);
                        SqlValues.Bind(command, "@system", row.Id);
                        SqlValues.Bind(command, "@category", requirement.Category);
                        SqlValues.Bind(command, "@requirement", requirement.Requirement);
                        // IsMandatory is stored as a flag through BindBool, the same way
                        // IsDemoData is.
                        SqlValues.BindBool(command, "@mandatory", requirement.IsMandatory);
                        SqlValues.Bind(command, "@notes", requirement.Notes);
                    });
            }

            // INSERT OR REPLACE means that if the system and document pair is constrained to be
            // unique, a document listed twice replaces its earlier link instead of failing the
            // whole transaction.
            foreach (TestedSystemEvidenceRow link in row.Evidence)
            {
                store.Execute(transaction, "INSERT OR REPLACE INTO TestedSystemEvidence (TestedSystemId, EvidenceDocumentId) VALUES (@system, @document)",
                    delegate(DbCommand command)
                    {
                        SqlValues.Bind(command, "@system", row.Id);
                        SqlValues.Bind(command, "@document", link.EvidenceDocumentId);
                    });
            }

            // Product links follow the same OR REPLACE rule as the evidence links, so a repeated
            // ProductId collapses to one link rather than aborting.
            foreach (TestedSystemProductRow product in row.Products)
            {
                store.Execute(transaction, "INSERT OR REPLACE INTO TestedSystemProduct (TestedSystemId, ProductId) VALUES (@system, @product)",
                    delegate(DbCommand command)
                    {
                        SqlValues.Bind(command, "@system", row.Id);
                        SqlValues.Bind(command, "@product", product.ProductId);
                    });
            }

            // Verifications reuse InsertVerification with the parent's Id, so a record's system is
            // always the one being inserted.
            foreach (VerificationRecordRow record in row.Verifications)
            {
                InsertVerification(store, transaction, row.Id, record);
            }
        }

        /// <summary>Record a verification against an existing system.</summary>
        public static void InsertVerification(LibraryStore store, DbTransaction transaction, string systemId, VerificationRecordRow record)
        {
            // systemId is not checked here and is passed to Bind as given.
            if (store == null) throw new ArgumentNullException("store");
            if (record == null) throw new ArgumentNullException("record");
            // Because this is INSERT OR REPLACE, recording a verification again with the same Id
            // replaces the earlier record instead of raising a conflict, provided Id is a key. The
            // snapshot hash is stored alongside the decision as supplied by the caller.
            store.Execute(transaction, "INSERT OR REPLACE INTO VerificationRecord (Id, TestedSystemId, ReviewerUserId, Decision, DecidedUtc, SnapshotHash, Comments) VALUES (@id, @system, @reviewer, @decision, @decidedUtc, @snapshot, @comments)",
                delegate(DbCommand command)
                {
                    SqlValues.Bind(command, "@id", record.Id);
                    SqlValues.Bind(command, "@system", systemId);
                    SqlValues.Bind(command, "@reviewer", record.ReviewerUserId);
                    SqlValues.Bind(command, "@decision", record.Decision);
                    SqlValues.BindTime(command, "@decidedUtc", record.DecidedUtc);
                    SqlValues.Bind(command, "@snapshot", record.SnapshotHash);
                    SqlValues.Bind(command, "@comments", record.Comments);
                });
        }

        /// <summary>
        /// Only LifecycleState and LastModifiedUtc change; Revision, ContentHash and every child
        /// row are left as they are. The affected-row count from Execute is discarded, so an
        /// unknown id matches no row and the call still returns normally.
        /// </summary>
        public static void UpdateLifecycle(LibraryStore store, DbTransaction transaction, string id, string state, DateTimeOffset modifiedUtc)
        {
            if (store == null) throw new ArgumentNullException("store");
            store.Execute(transaction, "UPDATE TestedSystem SET LifecycleState = @state, LastModifiedUtc = @modified WHERE Id = @id",
                delegate(DbCommand command)
                {
                    SqlValues.Bind(command, "@state", state);
                    SqlValues.BindTime(command, "@modified", modifiedUtc);
                    SqlValues.Bind(command, "@id", id);
                });
        }

        /// <summary>
        /// Only the TestedSystem row is named here. This method issues no deletes for the host,
        /// service, opening, requirement, link or verification rows that InsertSystem writes. As
        /// with UpdateLifecycle, an id that matches nothing passes silently.
        /// </summary>
        public static void DeleteSystem(LibraryStore store, DbTransaction transaction, string id)
        {
            if (store == null) throw new ArgumentNullException("store");
            store.Execute(transaction, "DELETE FROM TestedSystem WHERE Id = @id", delegate(DbCommand command) { SqlValues.Bind(command, "@id", id); });
        }

        /// <summary>
        /// This is an upsert in two statements: UPDATE by Id first, using the row count Execute
        /// returns, then INSERT only if nothing matched. For example, a new Id updates 0 rows and
        /// is inserted, while an existing Id updates 1 row and the insert is skipped.
        /// </summary>
        public static void UpsertManufacturer(LibraryStore store, DbTransaction transaction, ManufacturerRow manufacturer)
        {
            if (store == null) throw new ArgumentNullException("store");
            if (manufacturer == null) throw new ArgumentNullException("manufacturer");
            // Both statements bind the same five values, so a field added to one must be added to
            // the other or updates and inserts will store different columns.
            int updated = store.Execute(transaction, "UPDATE Manufacturer SET Name = @name, CountryCode = @country, Website = @website, IsDemoData = @demo WHERE Id = @id",
                delegate(DbCommand command)
                {
                    SqlValues.Bind(command, "@id", manufacturer.Id);
                    SqlValues.Bind(command, "@name", manufacturer.Name);
                    SqlValues.Bind(command, "@country", manufacturer.CountryCode);
                    SqlValues.Bind(command, "@website", manufacturer.Website);
                    SqlValues.BindBool(command, "@demo", manufacturer.IsDemoData);
                });
            // A count of zero means no Manufacturer row has this Id yet. Both statements run in
            // the caller's transaction, so the check and the insert see the same pending state.
            if (updated == 0)
            {
                store.Execute(transaction, "INSERT INTO Manufacturer (Id, Name, CountryCode, Website, IsDemoData) VALUES (@id, @name, @country, @website, @demo)",
                    delegate(DbCommand command)
                    {
                        SqlValues.Bind(command, "@id", manufacturer.Id);
                        SqlValues.Bind(command, "@name", manufacturer.Name);
                        SqlValues.Bind(command, "@country", manufacturer.CountryCode);
                        SqlValues.Bind(command, "@website", manufacturer.Website);
                        SqlValues.BindBool(command, "@demo", manufacturer.IsDemoData);
                    });
            }
        }

        /// <summary>
        /// This uses the same update-then-insert pattern as UpsertManufacturer. ManufacturerId is
        /// written as given and is not checked here against existing manufacturers.
        /// </summary>
        public static void UpsertProduct(LibraryStore store, DbTransaction transaction, ProductRow product)
        {
            if (store == null) throw new ArgumentNullException("store");
            if (product == null) throw new ArgumentNullException("product");
            int updated = store.Execute(transaction, "UPDATE Product SET ManufacturerId = @manufacturer, Name = @name, ProductCode = @code, ProductForm = @form, TechnicalDataUrl = @url, IsDemoData = @demo WHERE Id = @id",
                delegate(DbCommand command)
                {
                    SqlValues.Bind(command, "@id", product.Id);
                    SqlValues.Bind(command, "@manufacturer", product.ManufacturerId);
                    SqlValues.Bind(command, "@name", product.Name);
                    SqlValues.Bind(command, "@code", product.ProductCode);
                    SqlValues.Bind(command, "@form", product.ProductForm);
                    SqlValues.Bind(command, "@url", product.TechnicalDataUrl);
                    SqlValues.BindBool(command, "@demo", product.IsDemoData);
                });
            // Zero rows updated means the product is new, and it is inserted with the identical
            // parameter set.
            if (updated == 0)
            {
                store.Execute(transaction, "INSERT INTO Product (Id, ManufacturerId, Name, ProductCode, ProductForm, TechnicalDataUrl, IsDemoData) VALUES (@id, @manufacturer, @name, @code, @form, @url, @demo)",
                    delegate(DbCommand command)
                    {
                        SqlValues.Bind(command, "@id", product.Id);
                        SqlValues.Bind(command, "@manufacturer", product.ManufacturerId);
                        SqlValues.Bind(command, "@name", product.Name);
                        SqlValues.Bind(command, "@code", product.ProductCode);
                        SqlValues.Bind(command, "@form", product.ProductForm);
                        SqlValues.Bind(command, "@url", product.TechnicalDataUrl);
                        SqlValues.BindBool(command, "@demo", product.IsDemoData);
                    });
            }
        }

        /// <summary>
        /// Evidence documents are upserted by Id in the same way. Every column is overwritten on
        /// update, including DocumentHash and LocalFilePath.
        /// </summary>
        public static void UpsertDocument(LibraryStore store, DbTransaction transaction, EvidenceDocumentRow document)
        {
            if (store == null) throw new ArgumentNullException("store");
            if (document == null) throw new ArgumentNullException("document");
            int updated = store.Execute(transaction, "UPDATE EvidenceDocument SET DocumentName = @name, DocumentType = @type, DocumentReference = @reference, Revision = @revision, IssueDate = @issued, IssuingBody = @body, SourceUrl = @url, LocalFilePath = @path, PageNumber = @page, DrawingReference = @drawing, DocumentHash = @hash, Notes = @notes, IsDemoData = @demo WHERE Id = @id",
                delegate(DbCommand command)
                {
                    SqlValues.Bind(command, "@id", document.Id);
                    SqlValues.Bind(command, "@name", document.DocumentName);
                    SqlValues.Bind(command, "@type", document.DocumentType);
                    SqlValues.Bind(command, "@reference", document.DocumentReference);
                    SqlValues.Bind(command, "@revision", document.Revision);
                    SqlValues.BindTime(command, "@issued", document.IssueDate);
                    SqlValues.Bind(command, "@body", document.IssuingBody);
                    SqlValues.Bind(command, "@url", document.SourceUrl);
                    SqlValues.Bind(command, "@path", document.LocalFilePath);
                    // The page number is optional. A value such as 12 binds as 12L, and an absent
                    // page binds as null, not 0.
                    SqlValues.Bind(command, "@page", document.PageNumber.HasValue ? (object)(long)document.PageNumber.Value : null);
                    SqlValues.Bind(command, "@drawing", document.DrawingReference);
                    SqlValues.Bind(command, "@hash", document.DocumentHash);
                    SqlValues.Bind(command, "@notes", document.Notes);
                    SqlValues.BindBool(command, "@demo", document.IsDemoData);
                });
            // The insert repeats the update's fourteen bindings one for one, so the two lists must
            // be kept in step.
            if (updated == 0)
            {
                store.Execute(transaction, "INSERT INTO EvidenceDocument (Id, DocumentName, DocumentType, DocumentReference, Revision, IssueDate, IssuingBody, SourceUrl, LocalFilePath, PageNumber, DrawingReference, DocumentHash, Notes, IsDemoData) VALUES (@id, @name, @type, @reference, @revision, @issued, @body, @url, @path, @page, @drawing, @hash, @notes, @demo)",
                    delegate(DbCommand command)
                    {
                        SqlValues.Bind(command, "@id", document.Id);
                        SqlValues.Bind(command, "@name", document.DocumentName);
                        SqlValues.Bind(command, "@type", document.DocumentType);
                        SqlValues.Bind(command, "@reference", document.DocumentReference);
                        SqlValues.Bind(command, "@revision", document.Revision);
                        SqlValues.BindTime(command, "@issued", document.IssueDate);
                        SqlValues.Bind(command, "@body", document.IssuingBody);
                        SqlValues.Bind(command, "@url", document.SourceUrl);
                        SqlValues.Bind(command, "@path", document.LocalFilePath);
                        SqlValues.Bind(command, "@page", document.PageNumber.HasValue ? (object)(long)document.PageNumber.Value : null);
                        SqlValues.Bind(command, "@drawing", document.DrawingReference);
                        SqlValues.Bind(command, "@hash", document.DocumentHash);
                        SqlValues.Bind(command, "@notes", document.Notes);
                        SqlValues.BindBool(command, "@demo", document.IsDemoData);
                    });
            }
        }

        /// <summary>Removes demo rows: tested systems first, then products, manufacturers and documents.
        /// Returns the number of tested systems removed.</summary>
        public static int DeleteDemoData(LibraryStore store, DbTransaction transaction)
        {
            // Demo rows are deleted in a fixed order: TestedSystem and Product rows both carry a
            // ManufacturerId, so they are removed before the Manufacturer rows they point at.
            if (store == null) throw new ArgumentNullException("store");
            // Null is passed in place of a binder because these statements have no parameters.
            // Only this first count is kept for the return value.
            int removed = store.Execute(transaction, "DELETE FROM TestedSystem WHERE IsDemoData = 1", null);
            // Products go before manufacturers because each Product row names its manufacturer.
            store.Execute(transaction, "DELETE FROM Product WHERE IsDemoData = 1", null);
            store.Execute(transaction, "DELETE FROM Manufacturer WHERE IsDemoData = 1", null);
            // Evidence documents are removed last, after the tested systems whose evidence links
            // referred to them.
            store.Execute(transaction, "DELETE FROM EvidenceDocument WHERE IsDemoData = 1", null);
            // The result counts tested systems only. For example, purging 3 demo systems and 5
            // demo products returns 3.
            return removed;
        }
    }
}
