/*
 * Turns the text of a library data pack into one LibraryDataPack. Read parses the JSON and reads
 * the pack's identity and its manufacturer and product lists, then hands each entry under
 * "systems" to ReadSystem. ReadSystem builds a TestedSystem from its host, service, insulation,
 * opening, requirement and evidence entries, using the small readers below for ranges, numbers,
 * dates and enumeration names. One problems list is shared through the whole read: evidence
 * warnings, validator findings for each system and the provenance warning are added to it in that
 * order. Any refusal throws InvalidOperationException naming the source, so no partial pack is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Database.Serialisation
{
    /// <summary>
    /// Reads a library data pack written as JSON: its manufacturers, products and tested
    /// systems, each system with its host, service, insulation and opening limits held as
    /// bounded ranges (<c>min</c>/<c>max</c>) rather than discrete values.
    ///
    /// <para>
    /// One pack becomes one <see cref="LibraryDataPack"/>, carrying the validation problems
    /// found in its records.
    /// </para>
    ///
    /// <para>
    /// The reader is strict: a missing required name, an unrecognised enumeration value, a
    /// non-numeric number, an inverted range, a fill fraction outside (0, 1], a date that will
    /// not parse, or a tested system citing no evidence refuses the whole pack.
    /// </para>
    /// </summary>
    public sealed class JsonLibraryDataPackReader : ILibraryDataPackReader
    {
        public LibraryDataPack Read(string json, string source)
        {
            // Text that is null, empty or only whitespace is refused here, before parsing, with a
            // message naming the source.
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new InvalidOperationException($"The data pack '{source}' is empty.");
            }

            JsonDocument document;
            try
            {
                // The parser skips comments and accepts trailing commas. Anything else it cannot
                // parse is rethrown as InvalidOperationException with the parser's message, so
                // callers need to catch only one exception type.
                document = JsonDocument.Parse(json, new JsonDocumentOptions
                {
                    CommentHandling = JsonCommentHandling.Skip,
                    AllowTrailingCommas = true,
                });
            }
            catch (JsonException ex)
            {
                throw new InvalidOperationException($"The data pack '{source}' is not valid JSON: {ex.Message}");
            }

            // Every value is read while the document is still open, and the reading ends when the
            // pack is returned or a refusal is thrown.
            using (document)
            {
                JsonElement root = document.RootElement;
                // packId, version and title are required. A missing value, a blank one or one
                // given as a JSON number makes Text throw.
                string packId = Text(root, "packId", source);
                string version = Text(root, "version", source);
                string title = Text(root, "title", source);
                string notes = Optional(root, "notes");

                // A pack that states no provenance is read as manual data; an AI-extracted pack
                // is named as such by a warning below.
                DataProvenance packProvenance = Enum(
                    Optional(root, "provenance") ?? nameof(DataProvenance.Manual),
                    DataProvenance.Manual, source, "provenance");

                // The id and name of each manufacturer are required. Each manufacturer is imported
                // as not approved, and each product with isExtracted false, whatever the pack
                // says.
                var manufacturers = new List<Manufacturer>();
                var products = new List<Product>();
                var systems = new List<TestedSystem>();
                var problems = new List<ValidationProblem>();

                // A missing or non-array "manufacturers", "products" or "systems" yields no items
                // rather than an error. For systems, that then reaches the empty-pack refusal
                // below.
                foreach (JsonElement extractedManufacturer in Array(root, "manufacturers"))
                {
                    manufacturers.Add(new Manufacturer(
                        id: Text(extractedManufacturer, "id", source),
                        name: Text(extractedManufacturer, "name", source),
                        countryCode: Optional(extractedManufacturer, "countryCode"),
                        website: Optional(extractedManufacturer, "website"),
                        isApproved: false));
                }

                foreach (JsonElement extractedProduct in Array(root, "products"))
                {
                    products.Add(new Product(
                        id: Text(extractedProduct, "id", source),
                        manufacturerId: Text(extractedProduct, "manufacturerId", source),
                        name: Text(extractedProduct, "name", source),
                        productCode: Optional(extractedProduct, "productCode"),
                        productForm: Optional(extractedProduct, "productForm"),
                        technicalDataUrl: Optional(extractedProduct, "technicalDataUrl"),
                        isExtracted: false));
                }

                // Problems found inside each system are added to the shared list in the order the
                // systems appear in the pack.
                foreach (JsonElement extractedSystem in Array(root, "systems"))
                {
                    systems.Add(ReadSystem(extractedSystem, packProvenance, source, problems));
                }

                // A pack that has manufacturers and products but no systems is refused outright
                // and not returned as an empty library.
                if (systems.Count == 0)
                {
                    throw new InvalidOperationException(
                        $"The data pack '{source}' contains no tested systems.");
                }

                // This warning is added after every system has been read, so it comes last in the
                // problems list.
                if (packProvenance == DataProvenance.AiExtractedUnverified)
                {
                    problems.Add(ValidationProblem.Warning(
                        "provenance",
                        "AI EXTRACTED — REQUIRES HUMAN VERIFICATION. Every value in this pack was read out of a document " +
                        "by software and confirmed by nobody. Check each record against its cited source before approving it."));
                }

                return new LibraryDataPack(packId, version, title, manufacturers, products, systems, problems, notes);
            }
        }

        private static TestedSystem ReadSystem(
            JsonElement entry,
            DataProvenance packProvenance,
            string source,
            List<ValidationProblem> problems)
        {
            // The system id is required, because every child id below is built from it.
            string systemId = Text(entry, "id", source);

            // Child ids come from the system id, a letter and the entry's 1-based position in its
            // array. The second host of "FS-1" becomes "FS-1-H2", and the first insulation rule of
            // its first service becomes "FS-1-S1-I1". Reordering a pack's arrays therefore
            // renumbers the ids.
            var hostSpecs = new List<HostSpec>();
            int host = 0;
            foreach (JsonElement extractedHost in Array(entry, "hostSpecs"))
            {
                host++;
                // An absent enumeration value falls back to the named default, such as Unknown or
                // Unstated, because the caller substitutes that name before Enum runs. A present
                // but unrecognised value still refuses the pack.
                hostSpecs.Add(new HostSpec(
                    id: systemId + "-H" + host.ToString(CultureInfo.InvariantCulture),
                    hostKind: Enum(Optional(extractedHost, "hostKind") ?? nameof(HostKind.Unknown),
                        HostKind.Unknown, source, "hostKind"),
                    materialFamily: Enum(
                        Optional(extractedHost, "materialFamily") ?? nameof(HostMaterialFamily.Unknown),
                        HostMaterialFamily.Unknown, source, "materialFamily"),
                    rigidity: Enum(Optional(extractedHost, "rigidity") ?? nameof(RigidityClass.Unstated),
                        RigidityClass.Unstated, source, "rigidity"),
                    thickness: Range(extractedHost, "thicknessMillimetres", source),
                    requiredFireRatingText: Optional(extractedHost, "requiredFireRatingText"),
                    notes: Optional(extractedHost, "notes"),
                    materialFamilyDetail: Optional(extractedHost, "materialFamilyDetail")));
            }

            var serviceSpecs = new List<ServiceSpec>();
            int service = 0;
            foreach (JsonElement extractedService in Array(entry, "serviceSpecs"))
            {
                service++;
                string serviceId = systemId + "-S" + service.ToString(CultureInfo.InvariantCulture);

                // The insulation counter restarts for each service, so the ids stay unique only
                // because the service id is part of the prefix.
                var insulationRules = new List<InsulationSpecRule>();
                int rule = 0;
                foreach (JsonElement extractedInsulation in Array(extractedService, "insulation"))
                {
                    rule++;
                    string kind = Optional(extractedInsulation, "kind");
                    insulationRules.Add(new InsulationSpecRule(
                        id: serviceId + "-I" + rule.ToString(CultureInfo.InvariantCulture),
                        requirement: Enum(
                            Optional(extractedInsulation, "requirement") ?? nameof(InsulationRequirement.Unstated),
                            InsulationRequirement.Unstated, source, "insulation.requirement"),
                        // A rule with no kind stated keeps a null kind rather than being fed
                        // through Enum().
                        kind: kind == null ? (InsulationKind?)null
                            : Enum(kind, InsulationKind.Unknown, source, "insulation.kind"),
                        thickness: Range(extractedInsulation, "thicknessMillimetres", source),
                        continuity: Enum(
                            Optional(extractedInsulation, "continuity") ?? nameof(InsulationContinuity.Unknown),
                            InsulationContinuity.Unknown, source, "insulation.continuity"),
                        notes: Optional(extractedInsulation, "notes"),
                        kindDetail: Optional(extractedInsulation, "kindDetail")));
                }

                // Each dimension is a separate Range: an absent one is unbounded, and an inverted
                // one refuses the pack.
                serviceSpecs.Add(new ServiceSpec(
                    id: serviceId,
                    serviceType: Enum(Optional(extractedService, "serviceType") ?? nameof(ServiceType.Unknown),
                        ServiceType.Unknown, source, "serviceType"),
                    material: Enum(Optional(extractedService, "material") ?? nameof(ServiceMaterial.Unknown),
                        ServiceMaterial.Unknown, source, "material"),
                    formFactor: Enum(Optional(extractedService, "formFactor") ?? nameof(ServiceFormFactor.Unknown),
                        ServiceFormFactor.Unknown, source, "formFactor"),
                    outerDiameter: Range(extractedService, "outerDiameterMillimetres", source),
                    width: Range(extractedService, "widthMillimetres", source),
                    height: Range(extractedService, "heightMillimetres", source),
                    wallThickness: Range(extractedService, "wallThicknessMillimetres", source),
                    maxServicesPerOpening: Integer(extractedService, "maxServicesPerOpening", source),
                    insulation: insulationRules,
                    materialDetail: Optional(extractedService, "materialDetail"),
                    notes: Optional(extractedService, "notes"),
                    serviceSeparationMillimetres: Range(extractedService, "serviceSeparationMillimetres", source)));
            }

            // When the opening spec is absent or is not a JSON object, the system keeps
            // OpeningSpec.Unstated instead of an opening with every range unbounded.
            OpeningSpec opening = OpeningSpec.Unstated;
            if (entry.TryGetProperty("openingSpec", out JsonElement extractedOpening) &&
                extractedOpening.ValueKind == JsonValueKind.Object)
            {
                opening = new OpeningSpec(
                    shape: Enum(Optional(extractedOpening, "shape") ?? nameof(OpeningShape.Unknown),
                        OpeningShape.Unknown, source, "shape"),
                    width: Range(extractedOpening, "widthMillimetres", source),
                    height: Range(extractedOpening, "heightMillimetres", source),
                    diameter: Range(extractedOpening, "diameterMillimetres", source),
                    annularGap: Range(extractedOpening, "annularGapMillimetres", source),
                    maxPercentageFill: Fraction(extractedOpening, "maxPercentageFill", source),
                    notes: Optional(extractedOpening, "notes"),
                    minimumClearance: Range(extractedOpening, "minimumClearanceMillimetres", source),
                    openingSeparation: Range(extractedOpening, "openingSeparationMillimetres", source),
                    distanceToWallEdge: Range(extractedOpening, "distanceToWallEdgeMillimetres", source),
                    distanceToOpenings: Range(extractedOpening, "distanceToOpeningsMillimetres", source),
                    distanceToSlab: Range(extractedOpening, "distanceToSlabMillimetres", source));
            }

            // The requirement text is required. isMandatory is false only when the property is the
            // JSON literal false. An absent value, null or the string "false" all leave the
            // requirement mandatory.
            var installationRequirements = new List<InstallationRequirement>();
            int requirement = 0;
            foreach (JsonElement extractedRequirement in Array(entry, "installationRequirements"))
            {
                requirement++;
                installationRequirements.Add(new InstallationRequirement(
                    id: systemId + "-R" + requirement.ToString(CultureInfo.InvariantCulture),
                    category: Enum(Optional(extractedRequirement, "category") ?? nameof(InstallationRequirementCategory.Other),
                        InstallationRequirementCategory.Other, source, "category"),
                    requirement: Text(extractedRequirement, "requirement", source),
                    isMandatory: !extractedRequirement.TryGetProperty("isMandatory", out JsonElement m) ||
                                 m.ValueKind != JsonValueKind.False,
                    notes: Optional(extractedRequirement, "notes")));
            }

            // Each evidence entry needs a documentName. A missing or blank documentReference is
            // only a warning, added once for each such entry, and the entry is still kept.
            var evidence = new List<EvidenceDocument>();
            int evidenceIndex = 0;
            foreach (JsonElement extractedEvidence in Array(entry, "evidence"))
            {
                evidenceIndex++;
                string reference = Optional(extractedEvidence, "documentReference");
                if (string.IsNullOrWhiteSpace(reference))
                {
                    // A document with no reference number is a warning and not a refusal: its
                    // name still carries what a reviewer can look it up by.
                    problems.Add(ValidationProblem.Warning(
                        "evidence",
                        $"'{systemId}' cites a document with no reference number, so a reviewer cannot find what it points at."));
                }

                evidence.Add(new EvidenceDocument(
                    id: systemId + "-E" + evidenceIndex.ToString(CultureInfo.InvariantCulture),
                    documentName: Text(extractedEvidence, "documentName", source),
                    documentType: Enum(Optional(extractedEvidence, "documentType") ?? nameof(EvidenceDocumentType.Other),
                        EvidenceDocumentType.Other, source, "documentType"),
                    documentReference: reference,
                    revision: Optional(extractedEvidence, "revision"),
                    issueDate: Date(extractedEvidence, "issueDate", source),
                    issuingBody: Optional(extractedEvidence, "issuingBody"),
                    sourceUrl: Optional(extractedEvidence, "sourceUrl"),
                    checksum: null,
                    pageNumber: Integer(extractedEvidence, "pageNumber", source),
                    drawingReference: Optional(extractedEvidence, "drawingReference"),
                    null,
                    Optional(extractedEvidence, "notes"),
                    false));
            }

            // This check runs after the hosts, services and requirements have been read, so an
            // earlier refusal in any of them is reported first. A system with an empty or missing
            // "evidence" array stops the whole pack here.
            if (evidence.Count == 0)
            {
                // A library record with nothing behind it is a set of numbers somebody typed,
                // and refusing the pack is the only way the product can be honest about what
                // its own library is made of.
                throw new InvalidOperationException(
                    $"The data pack '{source}' has a record '{systemId}' citing no evidence. A tested system " +
                    "without a document is a set of numbers somebody typed, and importing one would put exactly that into the library.");
            }

            // An imported system always starts as a Draft at version 1, carries the pack's
            // provenance, and has no verifier or verification. evidenceBasis defaults to Tested
            // and scope to Company when the pack leaves them out.
            var tested = new TestedSystem(
                id: systemId,
                manufacturerId: Text(entry, "manufacturerId", source),
                title: Text(entry, "title", source),
                evidenceBasis: Enum(Optional(entry, "evidenceBasis") ?? nameof(EvidenceBasis.Tested),
                    EvidenceBasis.Tested, source, "evidenceBasis"),
                lifecycleState: LifecycleState.Draft,
                version: 1,
                systemReference: Optional(entry, "systemReference"),
                classification: Optional(entry, "classification"),
                dataProvenance: packProvenance,
                verifiedBy: null,
                productIds: Strings(entry, "productIds"),
                hostSpecs: hostSpecs,
                serviceSpecs: serviceSpecs,
                openingSpec: opening,
                installationRequirements: installationRequirements,
                evidence: evidence,
                verification: null,
                scope: Enum(Optional(entry, "scope") ?? nameof(LibraryScope.Company),
                    LibraryScope.Company, source, "scope"),
                validFrom: Date(entry, "validFrom", source),
                validTo: Date(entry, "validTo", source),
                isMasterLock: false,
                notes: Optional(entry, "notes"),
                null);

            // The problems the validator finds in each record travel with the pack.
            foreach (ValidationProblem problem in TestedSystemValidator.Validate(tested, strictForApproval: false))
            {
                // The validator runs in its non-strict mode, and its findings are only collected
                // here: none of them stops the import.
                problems.Add(problem);
            }

            return tested;
        }

        // ---- the shared shapes of an extracted value ----

        private static BoundedSpec Range(JsonElement parent, string name, string source)
        {
            // An absent range, or one not written as an object, reads as unbounded. So
            // "thicknessMillimetres": 100 given as a bare number is ignored rather than refused.
            if (!parent.TryGetProperty(name, out JsonElement range) || range.ValueKind != JsonValueKind.Object)
            {
                return BoundedSpec.Unbounded;
            }

            // Either end may be missing or null, which gives an open range on that side. The ends
            // are compared only when both are present.
            double? min = Number(range, "min", source);
            double? max = Number(range, "max", source);
            // Equal ends pass, so {"min": 50, "max": 50} is a single value, while {"min": 50,
            // "max": 25} refuses the pack and names the property.
            if (min is not null && max is not null && min > max)
            {
                // An inverted range is a wrong number in the source, not a value this build
                // should bend — refusing is the honest answer, and it names the value.
                throw new InvalidOperationException(
                    $"The data pack '{source}' states a range for '{name}' running from {min} down to {max}, which matches nothing.");
            }

            return BoundedSpec.Create(min, max);
        }

        private static double? Number(JsonElement parent, string name, string source)
        {
            // Only a missing property or JSON null counts as no value. A number written as a
            // string, such as "50", refuses the pack.
            if (!parent.TryGetProperty(name, out JsonElement value) || value.ValueKind == JsonValueKind.Null)
            {
                return null;
            }

            if (value.ValueKind != JsonValueKind.Number)
            {
                throw new InvalidOperationException($"The data pack '{source}' has a non-numeric '{name}'.");
            }

            return value.GetDouble();
        }

        /// <summary>
        /// <c>maxPercentageFill</c> — a fraction in (0, 1], refused outside it: a stated 120% or
        /// a stated -20% is not a boundary this build should carry.
        /// </summary>
        private static double? Fraction(JsonElement parent, string name, string source)
        {
            // The check is exclusive at zero and inclusive at one: 0.6 and 1 pass, while 0, -0.2
            // and 1.2 refuse the pack. A missing value stays null.
            double? value = Number(parent, name, source);
            if (value is null)
            {
                return null;
            }

            if (value <= 0 || value > 1)
            {
                throw new InvalidOperationException(
                    $"The data pack '{source}' states '{name}' as {value}. It is a fraction " +
                    "of the opening, greater than 0 and at most 1 — 60% is 0.6.");
            }

            return value;
        }

        /// <summary>
        /// A count, read as a JSON number and truncated to a whole number.
        /// </summary>
        private static int? Integer(JsonElement parent, string name, string source)
        {
            // The cast drops any fraction toward zero, so 2.9 reads as 2 and -1.5 as -1. Negative
            // counts are not refused here.
            double? value = Number(parent, name, source);
            if (value is null)
            {
                return null;
            }

            return (int)value.Value;
        }

        private static DateTimeOffset? Date(JsonElement parent, string name, string source)
        {
            // Only string values are read, so a date given as a JSON number reads as no date
            // instead of being refused.
            string text = Optional(parent, name);
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // AssumeUniversal gives a bare date such as "2018-08-23" an offset of zero. Without
            // AdjustToUniversal, an offset the text states itself is kept as written.
            if (!DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset when))
            {
                throw new InvalidOperationException(
                    $"The data pack '{source}' has '{name}' as '{text}', which is not a date. Use ISO 8601, for example 2018-08-23.");
            }

            return when;
        }

        private static TEnum Enum<TEnum>(string text, TEnum fallback, string source, string field) where TEnum : struct
        {
            // Underscores are removed and the text is trimmed, and then it is compared without
            // regard to case. So "ai_extracted_unverified" and "AiExtractedUnverified" match the
            // same member. Only names are accepted: a number written as a string matches no name
            // and refuses the pack.
            string wanted = text.Replace("_", string.Empty).Trim();
            foreach (string name in System.Enum.GetNames(typeof(TEnum)))
            {
                if (string.Equals(name, wanted, StringComparison.OrdinalIgnoreCase))
                {
                    return (TEnum)System.Enum.Parse(typeof(TEnum), name);
                }
            }

            // A name this build has not learned refuses the pack; the accepted names are listed
            // so the reader knows what would fit.
            throw new InvalidOperationException(
                $"The data pack '{source}' states '{text}' for '{field}', which this build does not recognise. " +
                $"Accepted values: {string.Join(", ", System.Enum.GetNames(typeof(TEnum)))}.");
        }

        // ---- plain JSON reading ----

        private static IEnumerable<JsonElement> Array(JsonElement parent, string name)
        {
            // This iterator is lazy: the property is looked up only when enumeration starts, and
            // an absent or non-array property yields nothing.
            if (parent.TryGetProperty(name, out JsonElement array) && array.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement item in array.EnumerateArray())
                {
                    yield return item;
                }
            }
        }

        private static IReadOnlyList<string> Strings(JsonElement parent, string name)
        {
            // Non-string and blank items are skipped without any warning, and the ones that are
            // kept are trimmed.
            var values = new List<string>();
            foreach (JsonElement item in Array(parent, name))
            {
                if (item.ValueKind == JsonValueKind.String)
                {
                    string value = item.GetString();
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        values.Add(value.Trim());
                    }
                }
            }
            return values;
        }

        private static string Text(JsonElement parent, string name, string source)
        {
            // Required fields go through Optional, so a value given as a non-string, such as a
            // number, is refused as missing.
            string value = Optional(parent, name);
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new InvalidOperationException(
                    $"The data pack '{source}' has an entry with no '{name}'.");
            }
            return value;
        }

        private static string Optional(JsonElement parent, string name)
        {
            // Only a non-blank JSON string counts as a value, and it comes back trimmed. Numbers,
            // booleans, objects and blank strings all read as null.
            return parent.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String &&
                   !string.IsNullOrWhiteSpace(value.GetString())
                ? value.GetString().Trim()
                : null;
        }
    }
}
