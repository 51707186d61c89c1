/*
 * Rebuilds tested-system rows and their child collections from the database, and also reads flat
 * manufacturer and product lists and single-value lookups. Systems reads the parent TestedSystem
 * rows with one filter and indexes them by id. It then runs one query per child table, whose WHERE
 * clause embeds that same parent filter as an IN subquery, so @id must be bound on every one of
 * those commands when an id is given. Each child row is attached to its owner through id
 * dictionaries, and insulation rules go one level deeper through the services already read. The
 * private Read* methods map each query's column positions onto a row object, so a column list and
 * its mapper must change together.
 */
namespace BWICCompliance.Database.Persistence
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;

    // =======================================================================
    // Library reader (v1.0.6)
    // =======================================================================
    // Reads back what LibraryStore wrote and rebuilds the same DTO row
    // types. Child collections are loaded in a handful of queries over the
    // read set (IN (...) parent key sets), never one query per child.
    // =======================================================================
    internal static class LibraryReader
    {
        /// <summary>
        /// Reads systems back. A non-null <paramref name="id"/> reads that one
        /// system; otherwise reads all of them (or only demo rows when
        /// <paramref name="demoOnly"/> is set). Every child collection is
        /// attached to its owning system.
        /// </summary>
        public static List<TestedSystemRow> Systems(
            LibraryStore store, string id = null, bool demoOnly = false)
        {
            // A null store fails at once with ArgumentNullException instead of failing later on
            // the first query.
            if (store == null) { throw new ArgumentNullException(nameof(store)); }

            // An id takes precedence over demoOnly: with id set, the demo filter is never applied.
            // With neither, where is empty and every system is read. For example, an id plus
            // demoOnly true still gives " WHERE Id = @id".
            string where = id != null
                ? " WHERE Id = @id"
                : (demoOnly ? " WHERE IsDemoData = 1" : string.Empty);

            // Parent-key subquery reused for the child collections.
            string parentKeys =
                "SELECT Id FROM TestedSystem" + where;

            // The same where text goes into both this query and parentKeys, so the child queries
            // below are filtered by exactly the condition that chose these parent rows.
            List<TestedSystemRow> systems = store.Read(
                "SELECT Id, ManufacturerId, Title, SystemReference, "
                + "EvidenceBasis, Classification, DataProvenance, "
                + "LifecycleState, Revision, SupersedesId, Scope, ValidFrom, "
                + "ValidTo, IsDemoData, Notes, ContentHash, CreatedUtc, "
                + "CreatedBy, LastModifiedUtc "
                + "FROM TestedSystem" + where,
                ReadSystem,
                command =>
                {
                    // Binding only when id is set matches the where text, because the demo and
                    // unfiltered forms contain no @id placeholder.
                    if (id != null) { SqlValues.Bind(command, "@id", id); }
                });

            // With no parents there is nothing to attach to, so every child query is skipped and
            // the empty list is returned as is.
            if (systems.Count == 0) { return systems; }

            // Ordinal comparison makes the owner lookup exact and case-sensitive.
            Dictionary<string, TestedSystemRow> byId =
                new Dictionary<string, TestedSystemRow>(StringComparer.Ordinal);
            foreach (TestedSystemRow row in systems)
            {
                // Assigning through the indexer means a repeated id keeps the row read last
                // instead of throwing, as Add would.
                byId[row.Id] = row;
            }

            // Child tables are filtered by a subquery over TestedSystem rather than by an id list
            // built in C#, so the statement text does not grow with the number of systems read.
            string subquery =
                " WHERE TestedSystemId IN (" + parentKeys + ")";

            // Host specs are added to their owner's HostSpecs list in the order the query returns
            // them.
            foreach (HostSpecRow host in store.Read(
                "SELECT Id, TestedSystemId, HostKind, MaterialFamily, "
                + "Rigidity, MinThicknessMm, MaxThicknessMm, "
                + "RequiredFireRating, Notes, MaterialFamilyDetail "
                + "FROM HostSpec" + subquery,
                ReadHost,
                command =>
                {
                    // This bind is still needed here because parentKeys carries @id into this
                    // child statement; without it the placeholder would have no value.
                    if (id != null) { SqlValues.Bind(command, "@id", id); }
                }))
            {
                // A row whose TestedSystemId has no loaded owner is skipped instead of raising an
                // error.
                if (byId.TryGetValue(host.TestedSystemId, out TestedSystemRow owner))
                {
                    owner.HostSpecs.Add(host);
                }
            }

            // Services need a second query for their insulation rules, so the
            // ServiceSpec ids they load are kept aside for that lookup.
            Dictionary<string, ServiceSpecRow> servicesById =
                new Dictionary<string, ServiceSpecRow>(StringComparer.Ordinal);
            // Service specs are read like hosts, but each one is also indexed for the insulation
            // pass that follows.
            foreach (ServiceSpecRow service in store.Read(
                "SELECT Id, TestedSystemId, ServiceType, ServiceMaterial, "
                + "MaterialDetail, "
                + "FormFactor, MinOuterDiameterMm, MaxOuterDiameterMm, "
                + "MinWidthMm, MaxWidthMm, MinHeightMm, MaxHeightMm, "
                + "MinWallThicknessMm, MaxWallThicknessMm, "
                + "MinServiceSeparationMm, MaxServiceSeparationMm, "
                + "MaxServicesPerOpening, Notes "
                + "FROM ServiceSpec" + subquery,
                ReadService,
                command =>
                {
                    // @id comes in through the parentKeys subquery, as in the host query.
                    if (id != null) { SqlValues.Bind(command, "@id", id); }
                }))
            {
                if (byId.TryGetValue(service.TestedSystemId, out TestedSystemRow owner))
                {
                    owner.ServiceSpecs.Add(service);
                    // Only services attached to a loaded system are indexed, so insulation rules
                    // can only attach to those services.
                    servicesById[service.Id] = service;
                }
            }

            // Insulation rules hang off ServiceSpec, so they are selected
            // through the services of the read systems.
            string serviceSubquery =
                " WHERE ServiceSpecId IN (SELECT Id FROM ServiceSpec"
                + " WHERE TestedSystemId IN (" + parentKeys + "))";

            // Rules are matched on ServiceSpecId through servicesById, not on a system id. The
            // nested subquery reaches the system filter through ServiceSpec.
            foreach (InsulationSpecRuleRow rule in store.Read(
                "SELECT Id, ServiceSpecId, Requirement, InsulationKind, "
                + "MinThicknessMm, MaxThicknessMm, Continuity, Notes, "
                + "KindDetail FROM InsulationSpecRule" + serviceSubquery,
                ReadInsulation,
                command =>
                {
                    // The @id placeholder sits two subqueries deep here but still needs this bind.
                    if (id != null) { SqlValues.Bind(command, "@id", id); }
                }))
            {
                // A rule whose service was not indexed above is dropped.
                if (servicesById.TryGetValue(rule.ServiceSpecId, out ServiceSpecRow owner))
                {
                    owner.Insulation.Add(rule);
                }
            }

            // OpeningSpec selects no Id column, so its rows are keyed only by TestedSystemId.
            foreach (OpeningSpecRow opening in store.Read(
                "SELECT TestedSystemId, Shape, MinWidthMm, MaxWidthMm, "
                + "MinHeightMm, MaxHeightMm, MinDiameterMm, MaxDiameterMm, "
                + "MinAnnularGapMm, MaxAnnularGapMm, "
                + "MinMinimumClearanceMm, MaxMinimumClearanceMm, "
                + "MinOpeningSeparationMm, MaxOpeningSeparationMm, "
                + "MinDistanceToWallEdgeMm, MaxDistanceToWallEdgeMm, "
                + "MinDistanceToOpeningsMm, MaxDistanceToOpeningsMm, "
                + "MinDistanceToSlabMm, MaxDistanceToSlabMm, "
                + "MaxPercentageFill, Notes "
                + "FROM OpeningSpec" + subquery,
                ReadOpening,
                command =>
                {
                    if (id != null) { SqlValues.Bind(command, "@id", id); }
                }))
            {
                if (byId.TryGetValue(opening.TestedSystemId, out TestedSystemRow owner))
                {
                    // OpeningSpec holds one value per system and is assigned rather than added. If
                    // two rows share a TestedSystemId, the one read last replaces the earlier one.
                    owner.OpeningSpec = opening;
                }
            }

            // Installation requirements are attached to their owner's list, including the
            // IsMandatory flag.
            foreach (InstallationRequirementRow requirement in store.Read(
                "SELECT Id, TestedSystemId, Category, Requirement, "
                + "IsMandatory, Notes FROM InstallationRequirement" + subquery,
                ReadRequirement,
                command =>
                {
                    // Same @id bind as the other child queries.
                    if (id != null) { SqlValues.Bind(command, "@id", id); }
                }))
            {
                if (byId.TryGetValue(requirement.TestedSystemId, out TestedSystemRow owner))
                {
                    // Requirements are kept in query order; no sorting is applied here.
                    owner.InstallationRequirements.Add(requirement);
                }
            }

            // Evidence may reference a document whose row is missing (an
            // orphaned link), so the LEFT JOIN yields a link with a null
            // document rather than dropping the link silently.
            foreach (TestedSystemEvidenceRow link in store.Read(
                "SELECT link.TestedSystemId, link.EvidenceDocumentId, "
                + "doc.Id, doc.DocumentName, doc.DocumentType, "
                + "doc.DocumentReference, doc.Revision, doc.IssueDate, "
                + "doc.IssuingBody, doc.SourceUrl, doc.LocalFilePath, "
                + "doc.PageNumber, doc.DrawingReference, doc.DocumentHash, "
                + "doc.Notes, doc.IsDemoData "
                + "FROM TestedSystemEvidence link "
                + "LEFT JOIN EvidenceDocument doc "
                + "ON doc.Id = link.EvidenceDocumentId "
                + "WHERE link.TestedSystemId IN (" + parentKeys + ")",
                ReadEvidenceLink,
                command =>
                {
                    if (id != null) { SqlValues.Bind(command, "@id", id); }
                }))
            {
                // The link is attached even when its Document stayed unset, so an orphaned link
                // remains visible on the system.
                if (byId.TryGetValue(link.TestedSystemId, out TestedSystemRow owner))
                {
                    owner.Evidence.Add(link);
                }
            }

            // Product links carry only the two key columns; product details are read separately
            // through Products.
            foreach (TestedSystemProductRow link in store.Read(
                "SELECT TestedSystemId, ProductId "
                + "FROM TestedSystemProduct" + subquery,
                ReadProductLink,
                command =>
                {
                    if (id != null) { SqlValues.Bind(command, "@id", id); }
                }))
            {
                // Links whose system was not loaded are skipped, like every other child row.
                if (byId.TryGetValue(link.TestedSystemId, out TestedSystemRow owner))
                {
                    owner.Products.Add(link);
                }
            }

            // Verification records are attached per system together with their snapshot hash.
            foreach (VerificationRecordRow verification in store.Read(
                "SELECT Id, TestedSystemId, ReviewerUserId, Decision, "
                + "DecidedUtc, SnapshotHash, Comments "
                + "FROM VerificationRecord" + subquery,
                ReadVerification,
                command =>
                {
                    if (id != null) { SqlValues.Bind(command, "@id", id); }
                }))
            {
                if (byId.TryGetValue(verification.TestedSystemId, out TestedSystemRow owner))
                {
                    // Several verifications per system are kept, in the order returned.
                    owner.Verifications.Add(verification);
                }
            }

            // The list built at the start is returned, now with its children attached in place on
            // the same row objects.
            return systems;
        }

        /// <summary>Reads the manufacturer rows.</summary>
        public static List<ManufacturerRow> Manufacturers(LibraryStore store)
        {
            // Same null guard as Systems.
            if (store == null) { throw new ArgumentNullException(nameof(store)); }

            // No WHERE clause and no parameters, so the binder is null and every manufacturer row,
            // demo or not, is read.
            return store.Read(
                "SELECT Id, Name, CountryCode, Website, "
                + "IsDemoData FROM Manufacturer",
                reader => new ManufacturerRow
                {
                    Id = SqlValues.String(reader, 0),
                    Name = SqlValues.String(reader, 1),
                    CountryCode = SqlValues.OptionalString(reader, 2),
                    Website = SqlValues.OptionalString(reader, 3),
                    IsDemoData = SqlValues.Bool(reader, 4)
                },
                null);
        }

        /// <summary>Reads the product rows.</summary>
        public static List<ProductRow> Products(LibraryStore store)
        {
            // Same null guard as Systems.
            if (store == null) { throw new ArgumentNullException(nameof(store)); }

            // Like Manufacturers, this reads every product with no filter and no binder.
            return store.Read(
                "SELECT Id, ManufacturerId, Name, ProductCode, "
                + "ProductForm, TechnicalDataUrl, IsDemoData FROM Product",
                reader => new ProductRow
                {
                    Id = SqlValues.String(reader, 0),
                    ManufacturerId = SqlValues.String(reader, 1),
                    Name = SqlValues.String(reader, 2),
                    ProductCode = SqlValues.OptionalString(reader, 3),
                    ProductForm = SqlValues.OptionalString(reader, 4),
                    TechnicalDataUrl = SqlValues.OptionalString(reader, 5),
                    IsDemoData = SqlValues.Bool(reader, 6)
                },
                null);
        }

        /// <summary>
        /// Returns the stored lifecycle state of one system, or null when it
        /// does not exist.
        /// </summary>
        public static string LifecycleStateOf(LibraryStore store, string id)
        {
            // Same null guard as Systems.
            if (store == null) { throw new ArgumentNullException(nameof(store)); }
            // The `as string` conversion turns any non-string result, such as a database null,
            // into null, just as a null from ReadScalar comes back as null.
            return store.ReadScalar(
                "SELECT LifecycleState FROM TestedSystem WHERE Id = @id",
                command => SqlValues.Bind(command, "@id", id)) as string;
        }

        /// <summary>Stored content hash of one system, or null.</summary>
        public static string ContentHashOf(LibraryStore store, string id)
        {
            // Same null guard as Systems.
            if (store == null) { throw new ArgumentNullException(nameof(store)); }
            // Same lookup pattern as LifecycleStateOf, with the same null handling through `as
            // string`.
            return store.ReadScalar(
                "SELECT ContentHash FROM TestedSystem WHERE Id = @id",
                command => SqlValues.Bind(command, "@id", id)) as string;
        }

        /// <summary>Whether a row exists for a manufacturer / product id.</summary>
        public static bool Exists(LibraryStore store, string table, string keyColumn, string key)
        {
            // Same null guard as Systems.
            if (store == null) { throw new ArgumentNullException(nameof(store)); }
            // Table and column names cannot be passed as SQL parameters, so they are spliced in
            // through QuoteIdentifier and only the key value is bound. LIMIT 1 stops after the
            // first match.
            object value = store.ReadScalar(
                "SELECT 1 FROM " + QuoteIdentifier(table) + " WHERE "
                + QuoteIdentifier(keyColumn) + " = @key LIMIT 1",
                command => SqlValues.Bind(command, "@key", key));
            // Any non-null scalar counts as found; the selected constant itself is never
            // inspected.
            return value != null;
        }

        private static string QuoteIdentifier(string name)
        {
            // Wraps the name in double quotes and doubles any quote inside it, so the name stays a
            // single identifier: a"b becomes "a""b". A null name becomes an empty quoted
            // identifier.
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        private static TestedSystemRow ReadSystem(DbDataReader reader)
        {
            // These ordinals follow the SELECT list in Systems exactly, so adding or reordering a
            // column there means shifting every index here. The Optional* helpers are used for the
            // columns this mapper treats as nullable.
            return new TestedSystemRow
            {
                Id = SqlValues.String(reader, 0),
                ManufacturerId = SqlValues.String(reader, 1),
                Title = SqlValues.String(reader, 2),
                SystemReference = SqlValues.OptionalString(reader, 3),
                EvidenceBasis = SqlValues.String(reader, 4),
                Classification = SqlValues.OptionalString(reader, 5),
                DataProvenance = SqlValues.String(reader, 6),
                LifecycleState = SqlValues.String(reader, 7),
                Revision = SqlValues.Int(reader, 8),
                SupersedesId = SqlValues.OptionalString(reader, 9),
                Scope = SqlValues.String(reader, 10),
                ValidFrom = SqlValues.OptionalTime(reader, 11),
                ValidTo = SqlValues.OptionalTime(reader, 12),
                IsDemoData = SqlValues.Bool(reader, 13),
                Notes = SqlValues.OptionalString(reader, 14),
                ContentHash = SqlValues.String(reader, 15),
                CreatedUtc = SqlValues.Time(reader, 16),
                CreatedBy = SqlValues.String(reader, 17),
                LastModifiedUtc = SqlValues.Time(reader, 18)
            };
        }

        private static HostSpecRow ReadHost(DbDataReader reader)
        {
            // Indexes match the HostSpec column list. The thickness bounds are optional doubles,
            // so either end of the range may be absent.
            return new HostSpecRow
            {
                Id = SqlValues.String(reader, 0),
                TestedSystemId = SqlValues.String(reader, 1),
                HostKind = SqlValues.String(reader, 2),
                MaterialFamily = SqlValues.String(reader, 3),
                Rigidity = SqlValues.String(reader, 4),
                MinThicknessMm = SqlValues.OptionalDouble(reader, 5),
                MaxThicknessMm = SqlValues.OptionalDouble(reader, 6),
                RequiredFireRating = SqlValues.OptionalString(reader, 7),
                Notes = SqlValues.OptionalString(reader, 8),
                MaterialFamilyDetail = SqlValues.OptionalString(reader, 9)
            };
        }

        private static ServiceSpecRow ReadService(DbDataReader reader)
        {
            // Index 16, MaxServicesPerOpening, is read as an optional int, unlike the optional
            // doubles around it. Notes is last at 17.
            return new ServiceSpecRow
            {
                Id = SqlValues.String(reader, 0),
                TestedSystemId = SqlValues.String(reader, 1),
                ServiceType = SqlValues.String(reader, 2),
                ServiceMaterial = SqlValues.String(reader, 3),
                MaterialDetail = SqlValues.OptionalString(reader, 4),
                FormFactor = SqlValues.String(reader, 5),
                MinOuterDiameterMm = SqlValues.OptionalDouble(reader, 6),
                MaxOuterDiameterMm = SqlValues.OptionalDouble(reader, 7),
                MinWidthMm = SqlValues.OptionalDouble(reader, 8),
                MaxWidthMm = SqlValues.OptionalDouble(reader, 9),
                MinHeightMm = SqlValues.OptionalDouble(reader, 10),
                MaxHeightMm = SqlValues.OptionalDouble(reader, 11),
                MinWallThicknessMm = SqlValues.OptionalDouble(reader, 12),
                MaxWallThicknessMm = SqlValues.OptionalDouble(reader, 13),
                MinServiceSeparationMm = SqlValues.OptionalDouble(reader, 14),
                MaxServiceSeparationMm = SqlValues.OptionalDouble(reader, 15),
                MaxServicesPerOpening = SqlValues.OptionalInt(reader, 16),
                Notes = SqlValues.OptionalString(reader, 17)
            };
        }

        private static InsulationSpecRuleRow ReadInsulation(DbDataReader reader)
        {
            // Requirement and Continuity are read as required strings, while the kind, thickness
            // bounds and KindDetail are optional.
            return new InsulationSpecRuleRow
            {
                Id = SqlValues.String(reader, 0),
                ServiceSpecId = SqlValues.String(reader, 1),
                Requirement = SqlValues.String(reader, 2),
                InsulationKind = SqlValues.OptionalString(reader, 3),
                MinThicknessMm = SqlValues.OptionalDouble(reader, 4),
                MaxThicknessMm = SqlValues.OptionalDouble(reader, 5),
                Continuity = SqlValues.String(reader, 6),
                Notes = SqlValues.OptionalString(reader, 7),
                KindDetail = SqlValues.OptionalString(reader, 8)
            };
        }

        private static OpeningSpecRow ReadOpening(DbDataReader reader)
        {
            // Index 0 is TestedSystemId because the query selects no Id. Every bound after it is
            // an optional double, with Notes last at 21.
            return new OpeningSpecRow
            {
                TestedSystemId = SqlValues.String(reader, 0),
                Shape = SqlValues.String(reader, 1),
                MinWidthMm = SqlValues.OptionalDouble(reader, 2),
                MaxWidthMm = SqlValues.OptionalDouble(reader, 3),
                MinHeightMm = SqlValues.OptionalDouble(reader, 4),
                MaxHeightMm = SqlValues.OptionalDouble(reader, 5),
                MinDiameterMm = SqlValues.OptionalDouble(reader, 6),
                MaxDiameterMm = SqlValues.OptionalDouble(reader, 7),
                MinAnnularGapMm = SqlValues.OptionalDouble(reader, 8),
                MaxAnnularGapMm = SqlValues.OptionalDouble(reader, 9),
                MinMinimumClearanceMm = SqlValues.OptionalDouble(reader, 10),
                MaxMinimumClearanceMm = SqlValues.OptionalDouble(reader, 11),
                MinOpeningSeparationMm = SqlValues.OptionalDouble(reader, 12),
                MaxOpeningSeparationMm = SqlValues.OptionalDouble(reader, 13),
                MinDistanceToWallEdgeMm = SqlValues.OptionalDouble(reader, 14),
                MaxDistanceToWallEdgeMm = SqlValues.OptionalDouble(reader, 15),
                MinDistanceToOpeningsMm = SqlValues.OptionalDouble(reader, 16),
                MaxDistanceToOpeningsMm = SqlValues.OptionalDouble(reader, 17),
                MinDistanceToSlabMm = SqlValues.OptionalDouble(reader, 18),
                MaxDistanceToSlabMm = SqlValues.OptionalDouble(reader, 19),
                MaxPercentageFill = SqlValues.OptionalDouble(reader, 20),
                Notes = SqlValues.OptionalString(reader, 21)
            };
        }

        private static InstallationRequirementRow ReadRequirement(DbDataReader reader)
        {
            // IsMandatory at index 4 goes through Bool, the only non-string column in this row.
            return new InstallationRequirementRow
            {
                Id = SqlValues.String(reader, 0),
                TestedSystemId = SqlValues.String(reader, 1),
                Category = SqlValues.String(reader, 2),
                Requirement = SqlValues.String(reader, 3),
                IsMandatory = SqlValues.Bool(reader, 4),
                Notes = SqlValues.OptionalString(reader, 5)
            };
        }

        private static TestedSystemEvidenceRow ReadEvidenceLink(DbDataReader reader)
        {
            // The two link columns come from TestedSystemEvidence itself and are read even when
            // the joined document is absent.
            TestedSystemEvidenceRow link = new TestedSystemEvidenceRow
            {
                TestedSystemId = SqlValues.String(reader, 0),
                EvidenceDocumentId = SqlValues.String(reader, 1)
            };

            // Columns 2..15 belong to the joined EvidenceDocument and are
            // null for an orphaned link.
            if (!reader.IsDBNull(2))
            {
                // Built only when doc.Id is non-null; otherwise Document is left unassigned. The
                // document's own IsDemoData is read at index 15.
                link.Document = new EvidenceDocumentRow
                {
                    Id = SqlValues.String(reader, 2),
                    DocumentName = SqlValues.String(reader, 3),
                    DocumentType = SqlValues.String(reader, 4),
                    DocumentReference = SqlValues.OptionalString(reader, 5),
                    Revision = SqlValues.OptionalString(reader, 6),
                    IssueDate = SqlValues.OptionalTime(reader, 7),
                    IssuingBody = SqlValues.OptionalString(reader, 8),
                    SourceUrl = SqlValues.OptionalString(reader, 9),
                    LocalFilePath = SqlValues.OptionalString(reader, 10),
                    PageNumber = SqlValues.OptionalInt(reader, 11),
                    DrawingReference = SqlValues.OptionalString(reader, 12),
                    DocumentHash = SqlValues.OptionalString(reader, 13),
                    Notes = SqlValues.OptionalString(reader, 14),
                    IsDemoData = SqlValues.Bool(reader, 15)
                };
            }

            // The link is returned in both cases, so the Systems loop sees every row the LEFT JOIN
            // produced.
            return link;
        }

        private static TestedSystemProductRow ReadProductLink(DbDataReader reader)
        {
            // Only the two keys are mapped, matching the two-column SELECT.
            return new TestedSystemProductRow
            {
                TestedSystemId = SqlValues.String(reader, 0),
                ProductId = SqlValues.String(reader, 1)
            };
        }

        private static VerificationRecordRow ReadVerification(DbDataReader reader)
        {
            // DecidedUtc uses Time and SnapshotHash String, both read as required values, while
            // Comments is the only optional column.
            return new VerificationRecordRow
            {
                Id = SqlValues.String(reader, 0),
                TestedSystemId = SqlValues.String(reader, 1),
                ReviewerUserId = SqlValues.String(reader, 2),
                Decision = SqlValues.String(reader, 3),
                DecidedUtc = SqlValues.Time(reader, 4),
                SnapshotHash = SqlValues.String(reader, 5),
                Comments = SqlValues.OptionalString(reader, 6)
            };
        }
    }
}
