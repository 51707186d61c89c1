/*
 * Serialises a single tested system to an indented UTF-8 JSON data pack. The pack has header
 * fields, a manufacturers array with at most one entry, a products array, and a systems array
 * holding just this system. Write streams everything through a Utf8JsonWriter into a memory stream
 * and decodes the bytes once the writer has been disposed. The Optional, Date and Range helpers
 * skip a property entirely when there is nothing to write, so those fields are left out rather
 * than written as null or blank. Lifecycle state and revision appear only as prose in the notes
 * text, and verifications are not written at all.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Database.Serialisation
{
    /// <summary>Writes one tested system as an indented JSON data pack, together with its
    /// manufacturer, its products and a note on where it was exported from.</summary>
    public sealed class JsonLibraryDataPackWriter : ILibraryDataPackWriter
    {
        /// <summary>
        /// names may be null, in which case LibraryNames.Empty is used. Only system is checked for
        /// null.
        /// </summary>
        public string Write(TestedSystem system, LibraryNames names, string author, DateTimeOffset exportedAt)
        {
            if (system is null) throw new ArgumentNullException(nameof(system));
            LibraryNames n = names ?? LibraryNames.Empty;
            using var stream = new MemoryStream();
            using (var json = new Utf8JsonWriter(stream, new JsonWriterOptions
            {
                Indented = true,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            }))
            {
                json.WriteStartObject();
                // The id is sanitised through Safe, so 'SYS 12/a' becomes 'EXPORT-SYS-12-a', and a
                // blank id gives 'EXPORT-RECORD'.
                json.WriteString("packId", "EXPORT-" + Safe(system.Id));
                json.WriteString("version", "1");
                // With reference 'FS-01' and title 'Pipe seal' this writes 'FS-01 — Pipe seal'. A
                // blank reference leaves the title alone.
                json.WriteString("title", string.IsNullOrWhiteSpace(system.SystemReference)
                    ? system.Title
                    : system.SystemReference + " — " + system.Title);
                json.WriteString("notes", Provenance(system, author, exportedAt));
                json.WriteString("provenance", system.DataProvenance.ToString());
                WriteManufacturer(json, system, n);
                WriteProducts(json, system, n);
                json.WritePropertyName("systems");
                json.WriteStartArray();
                WriteSystem(json, system);
                json.WriteEndArray();
                json.WriteEndObject();
            }
            // The finished bytes are decoded once, so the caller receives text rather than a byte
            // array.
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>
        /// A blank author becomes 'an unnamed user'. exportedAt is converted to UTC before
        /// formatting, so an export at 10:30 +01:00 reads '09:30 UTC'. The invariant culture keeps
        /// the digits and separators fixed whatever the machine's locale.
        /// </summary>
        private static string Provenance(TestedSystem system, string author, DateTimeOffset exportedAt)
        {
            string who = string.IsNullOrWhiteSpace(author) ? "an unnamed user" : author;
            return "Exported from BWIC Compliance by " + who + " on "
                + exportedAt.UtcDateTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " UTC. "
                + "In the library it was exported from, this record was "
                + system.LifecycleState.ToString().ToUpperInvariant() + " at revision "
                + system.Revision.ToString(CultureInfo.InvariantCulture) + ". "
                + "This file cannot carry a lifecycle state or a verification: importing it creates a "
                + "DRAFT for the receiving library's own reviewer to decide on.";
        }

        /// <summary>
        /// The manufacturers property is always present, even if the array is empty. The name is
        /// looked up through the supplied LibraryNames.
        /// </summary>
        private static void WriteManufacturer(Utf8JsonWriter json, TestedSystem system, LibraryNames names)
        {
            json.WritePropertyName("manufacturers");
            json.WriteStartArray();
            // Omitted when the system declares no manufacturer.
            if (!string.IsNullOrWhiteSpace(system.ManufacturerId))
            {
                json.WriteStartObject();
                json.WriteString("id", system.ManufacturerId);
                json.WriteString("name", names.Manufacturer(system.ManufacturerId));
                json.WriteEndObject();
            }
            json.WriteEndArray();
        }

        /// <summary>
        /// Each product entry repeats the system's manufacturerId, and blank ids are skipped.
        /// </summary>
        private static void WriteProducts(Utf8JsonWriter json, TestedSystem system, LibraryNames names)
        {
            json.WritePropertyName("products");
            json.WriteStartArray();
            foreach (string productId in system.ProductIds)
            {
                if (string.IsNullOrWhiteSpace(productId)) continue;
                json.WriteStartObject();
                json.WriteString("id", productId);
                json.WriteString("manufacturerId", system.ManufacturerId);
                json.WriteString("name", names.Product(productId));
                json.WriteEndObject();
            }
            json.WriteEndArray();
        }

        /// <summary>
        /// Required fields are written unconditionally, followed by each child collection as an
        /// array that may be empty. The system's Id is written unchanged here, unlike the sanitised
        /// packId.
        /// </summary>
        private static void WriteSystem(Utf8JsonWriter json, TestedSystem system)
        {
            json.WriteStartObject();
            json.WriteString("id", system.Id);
            json.WriteString("manufacturerId", system.ManufacturerId);
            json.WriteString("title", system.Title);
            json.WriteString("evidenceBasis", system.EvidenceBasis.ToString());
            json.WriteString("scope", system.Scope.ToString());
            Optional(json, "systemReference", system.SystemReference);
            Optional(json, "classification", system.Classification);
            Optional(json, "notes", system.Notes);
            Date(json, "validFrom", system.ValidFrom);
            Date(json, "validTo", system.ValidTo);

            json.WritePropertyName("productIds");
            json.WriteStartArray();
            foreach (string id in system.ProductIds) json.WriteStringValue(id);
            json.WriteEndArray();

            json.WritePropertyName("hostSpecs");
            json.WriteStartArray();
            foreach (HostSpec host in system.HostSpecs)
            {
                json.WriteStartObject();
                json.WriteString("hostKind", host.HostKind.ToString());
                json.WriteString("materialFamily", host.MaterialFamily.ToString());
                Optional(json, "materialFamilyDetail", host.MaterialFamilyDetail);
                json.WriteString("rigidity", host.Rigidity.ToString());
                Range(json, "thicknessMillimetres", host.ThicknessMillimetres);
                Optional(json, "requiredFireRatingText", host.RequiredFireRatingText);
                Optional(json, "notes", host.Notes);
                json.WriteEndObject();
            }
            json.WriteEndArray();

            json.WritePropertyName("serviceSpecs");
            json.WriteStartArray();
            foreach (ServiceSpec service in system.ServiceSpecs)
            {
                json.WriteStartObject();
                json.WriteString("serviceType", service.ServiceType.ToString());
                json.WriteString("material", service.Material.ToString());
                Optional(json, "materialDetail", service.MaterialDetail);
                json.WriteString("formFactor", service.FormFactor.ToString());
                Range(json, "outerDiameterMillimetres", service.OuterDiameterMillimetres);
                Range(json, "widthMillimetres", service.WidthMillimetres);
                Range(json, "heightMillimetres", service.HeightMillimetres);
                Range(json, "wallThicknessMillimetres", service.WallThicknessMillimetres);
                Range(json, "serviceSeparationMillimetres", service.ServiceSeparationMillimetres);
                // A missing cap is left out instead of being written as zero or null.
                if (service.MaxServicesPerOpening.HasValue)
                    json.WriteNumber("maxServicesPerOpening", service.MaxServicesPerOpening.Value);
                Optional(json, "notes", service.Notes);
                json.WritePropertyName("insulation");
                json.WriteStartArray();
                foreach (InsulationSpecRule rule in service.Insulation)
                {
                    json.WriteStartObject();
                    json.WriteString("requirement", rule.Requirement.ToString());
                    // Kind is nullable, so the key appears only when a kind is set.
                    if (rule.Kind.HasValue) json.WriteString("kind", rule.Kind.Value.ToString());
                    Optional(json, "kindDetail", rule.KindDetail);
                    Range(json, "thicknessMillimetres", rule.ThicknessMillimetres);
                    json.WriteString("continuity", rule.Continuity.ToString());
                    Optional(json, "notes", rule.Notes);
                    json.WriteEndObject();
                }
                json.WriteEndArray();
                json.WriteEndObject();
            }
            json.WriteEndArray();

            WriteOpening(json, system.OpeningSpec);

            json.WritePropertyName("installationRequirements");
            json.WriteStartArray();
            foreach (InstallationRequirement item in system.InstallationRequirements)
            {
                json.WriteStartObject();
                json.WriteString("category", item.Category.ToString());
                json.WriteString("requirement", item.Requirement);
                json.WriteBoolean("isMandatory", item.IsMandatory);
                Optional(json, "notes", item.Notes);
                json.WriteEndObject();
            }
            json.WriteEndArray();

            json.WritePropertyName("evidence");
            json.WriteStartArray();
            // Each document is exported by its content only; no document id or link id goes into
            // the file.
            foreach (EvidenceDocument document in system.Evidence)
            {
                json.WriteStartObject();
                json.WriteString("documentName", document.DocumentName);
                json.WriteString("documentType", document.DocumentType.ToString());
                Optional(json, "documentReference", document.DocumentReference);
                Optional(json, "revision", document.Revision);
                Date(json, "issueDate", document.IssueDate);
                Optional(json, "issuingBody", document.IssuingBody);
                Optional(json, "sourceUrl", document.SourceUrl);
                Optional(json, "drawingReference", document.DrawingReference);
                if (document.PageNumber.HasValue) json.WriteNumber("pageNumber", document.PageNumber.Value);
                Optional(json, "notes", document.Notes);
                json.WriteEndObject();
            }
            json.WriteEndArray();
            json.WriteEndObject();
        }

        /// <summary>
        /// openingSpec is always written as an object. If every range in it is unbounded and there
        /// is no fill limit or notes, it holds just shape.
        /// </summary>
        private static void WriteOpening(Utf8JsonWriter json, OpeningSpec opening)
        {
            json.WritePropertyName("openingSpec");
            json.WriteStartObject();
            json.WriteString("shape", opening.Shape.ToString());
            Range(json, "widthMillimetres", opening.WidthMillimetres);
            Range(json, "heightMillimetres", opening.HeightMillimetres);
            Range(json, "diameterMillimetres", opening.DiameterMillimetres);
            Range(json, "annularGapMillimetres", opening.AnnularGapMillimetres);
            Range(json, "minimumClearanceMillimetres", opening.MinimumClearanceMillimetres);
            Range(json, "openingSeparationMillimetres", opening.OpeningSeparationMillimetres);
            Range(json, "distanceToWallEdgeMillimetres", opening.DistanceToWallEdgeMillimetres);
            Range(json, "distanceToOpeningsMillimetres", opening.DistanceToOpeningsMillimetres);
            Range(json, "distanceToSlabMillimetres", opening.DistanceToSlabMillimetres);
            if (opening.MaxPercentageFill.HasValue)
                json.WriteNumber("maxPercentageFill", opening.MaxPercentageFill.Value);
            Optional(json, "notes", opening.Notes);
            json.WriteEndObject();
        }

        /// <summary>
        /// An unbounded spec writes nothing at all. A spec with only a minimum of 50 gives {"min":
        /// 50} with no max key, so a missing key marks the side that has no value.
        /// </summary>
        private static void Range(Utf8JsonWriter json, string name, BoundedSpec spec)
        {
            if (spec.IsUnbounded) return;
            json.WritePropertyName(name);
            json.WriteStartObject();
            if (spec.Minimum.HasValue) json.WriteNumber("min", spec.Minimum.Value);
            if (spec.Maximum.HasValue) json.WriteNumber("max", spec.Maximum.Value);
            json.WriteEndObject();
        }

        /// <summary>
        /// Whitespace-only text counts as absent, so '  ' is dropped just like null. The
        /// null-forgiving operator only quiets the compiler after that check.
        /// </summary>
        private static void Optional(Utf8JsonWriter json, string name, string value)
        {
            if (!string.IsNullOrWhiteSpace(value)) json.WriteString(name, value!);
        }

        /// <summary>
        /// Only the UTC calendar date is kept. For example, 00:30 at +02:00 is 22:30 UTC on the
        /// previous day, and that earlier day is what gets written.
        /// </summary>
        private static void Date(Utf8JsonWriter json, string name, DateTimeOffset? value)
        {
            if (value.HasValue)
                json.WriteString(name, value.Value.UtcDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Replaces every character other than a letter, digit or '-' with '-', so the length stays
        /// the same. char.IsLetterOrDigit accepts letters from any script, so an accented letter
        /// such as 'É' passes through unchanged.
        /// </summary>
        private static string Safe(string? value)
        {
            if (string.IsNullOrWhiteSpace(value)) return "RECORD";
            var builder = new StringBuilder(value.Length);
            foreach (char c in value) builder.Append(char.IsLetterOrDigit(c) || c == '-' ? c : '-');
            return builder.ToString();
        }
    }
}
