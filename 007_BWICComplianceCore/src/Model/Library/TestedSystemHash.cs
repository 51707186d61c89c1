using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// The fingerprints of a tested system's content: what a reviewer approved, what the library
    /// stores, and what two readings of one document are compared on.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>Content, not state.</b> The lifecycle state, the review decision, the library scope, the
    /// lock and the revision chain are about the record, not what it says, so a transition never
    /// changes <see cref="Compute"/>: that is how the library tells a decision from an edit.
    /// </para>
    /// <para>
    /// <b>Sets hash as sets.</b> Products, hosts, services, insulation rules, installation
    /// requirements and documents are sorted before hashing, and child rows are hashed without their
    /// ids (which are given by position), so a record read back in another order hashes the same.
    /// An absent text and an empty one hash the same, because storage may turn one into the other.
    /// </para>
    /// <para>
    /// Fields are written as <c>name U+001F value U+001E</c> with both separators escaped inside
    /// values, numbers in the round-trip invariant form and dates as UTC ticks; the result is the
    /// lower-case hex SHA-256 of that text.
    /// </para>
    /// </remarks>
    public static class TestedSystemHash {
        /// <summary>The hash of everything <paramref name="system"/> states, including its id and revision.</summary>
        public static string Compute(TestedSystem system) {
            if (system == null) throw new ArgumentNullException(nameof(system));

            var text = new StringBuilder(2048);
            // The id and revision are in, so an approval of one record or revision never fits another.
            Field(text, "id", system.Id);
            Field(text, "revision", system.Revision.ToString(CultureInfo.InvariantCulture));
            Field(text, "manufacturer", system.ManufacturerId);
            Field(text, "title", system.Title);
            Field(text, "reference", system.SystemReference);
            Field(text, "classification", system.Classification);
            Field(text, "basis", system.EvidenceBasis.ToString());
            Field(text, "provenance", system.DataProvenance.ToString());
            Field(text, "validFrom", Date(system.ValidFrom));
            Field(text, "validTo", Date(system.ValidTo));
            Field(text, "notes", system.Notes);

            var products = new List<string>(system.ProductIds.Count);
            foreach (string product in system.ProductIds) products.Add(product ?? string.Empty);
            Set(text, "product", products);

            AppendScope(text, system, withNotes: true);

            var requirements = new List<string>(system.InstallationRequirements.Count);
            foreach (InstallationRequirement requirement in system.InstallationRequirements)
                requirements.Add(Requirement(requirement));
            Set(text, "requirement", requirements);

            var documents = new List<string>(system.Evidence.Count);
            foreach (EvidenceDocument document in system.Evidence) documents.Add(Document(document));
            Set(text, "evidence", documents);

            return Sha256(text.ToString());
        }

        /// <summary>
        /// The hash of the scope <paramref name="system"/> discloses: its hosts, services and opening,
        /// without ids, notes or anything about the record itself. Two records whose scopes hash alike
        /// state the same limits, whatever they are called.
        /// </summary>
        public static string Scope(TestedSystem system) {
            if (system == null) throw new ArgumentNullException(nameof(system));

            var text = new StringBuilder(1024);
            AppendScope(text, system, withNotes: false);
            return Sha256(text.ToString());
        }

        /// <summary>
        /// True when the record's latest decision is an approval made against exactly the content it
        /// now has. False when nobody approved it, when the decision was not an approval, or when the
        /// content changed afterwards.
        /// </summary>
        public static bool MatchesApproval(TestedSystem system) {
            if (system == null) throw new ArgumentNullException(nameof(system));

            VerificationRecord verification = system.Verification;
            return verification != null
                && verification.Decision == VerificationDecision.Approved
                && string.Equals(verification.SnapshotHash, Compute(system), StringComparison.Ordinal);
        }

        // ---- the scope: hosts, services, opening ----

        private static void AppendScope(StringBuilder text, TestedSystem system, bool withNotes) {
            var hosts = new List<string>(system.HostSpecs.Count);
            foreach (HostSpec host in system.HostSpecs) hosts.Add(Host(host, withNotes));
            Set(text, "host", hosts);

            var services = new List<string>(system.ServiceSpecs.Count);
            foreach (ServiceSpec service in system.ServiceSpecs) services.Add(Service(service, withNotes));
            Set(text, "service", services);

            Field(text, "opening", Opening(system.OpeningSpec, withNotes));
        }

        private static string Host(HostSpec host, bool withNotes) {
            if (host == null) return string.Empty;
            var text = new StringBuilder(256);
            Field(text, "kind", host.HostKind.ToString());
            Field(text, "material", host.MaterialFamily.ToString());
            Field(text, "materialDetail", host.MaterialFamilyDetail);
            Field(text, "rigidity", host.Rigidity.ToString());
            Field(text, "thickness", Range(host.ThicknessMillimetres));
            Field(text, "fireRating", host.RequiredFireRatingText);
            if (withNotes) Field(text, "notes", host.Notes);
            return text.ToString();
        }

        private static string Service(ServiceSpec service, bool withNotes) {
            if (service == null) return string.Empty;
            var text = new StringBuilder(512);
            Field(text, "type", service.ServiceType.ToString());
            Field(text, "material", service.Material.ToString());
            Field(text, "materialDetail", service.MaterialDetail);
            Field(text, "form", service.FormFactor.ToString());
            Field(text, "outerDiameter", Range(service.OuterDiameterMillimetres));
            Field(text, "width", Range(service.WidthMillimetres));
            Field(text, "height", Range(service.HeightMillimetres));
            Field(text, "wallThickness", Range(service.WallThicknessMillimetres));
            Field(text, "separation", Range(service.ServiceSeparationMillimetres));
            Field(text, "maxServices", service.MaxServicesPerOpening.HasValue
                ? service.MaxServicesPerOpening.Value.ToString(CultureInfo.InvariantCulture)
                : string.Empty);
            if (withNotes) Field(text, "notes", service.Notes);

            var rules = new List<string>(service.Insulation.Count);
            foreach (InsulationSpecRule rule in service.Insulation) rules.Add(Insulation(rule, withNotes));
            Set(text, "insulation", rules);
            return text.ToString();
        }

        private static string Insulation(InsulationSpecRule rule, bool withNotes) {
            if (rule == null) return string.Empty;
            var text = new StringBuilder(128);
            Field(text, "requirement", rule.Requirement.ToString());
            Field(text, "kind", rule.Kind.HasValue ? rule.Kind.Value.ToString() : string.Empty);
            Field(text, "kindDetail", rule.KindDetail);
            Field(text, "thickness", Range(rule.ThicknessMillimetres));
            Field(text, "continuity", rule.Continuity.ToString());
            if (withNotes) Field(text, "notes", rule.Notes);
            return text.ToString();
        }

        private static string Opening(OpeningSpec opening, bool withNotes) {
            var text = new StringBuilder(256);
            Field(text, "shape", opening.Shape.ToString());
            Field(text, "width", Range(opening.WidthMillimetres));
            Field(text, "height", Range(opening.HeightMillimetres));
            Field(text, "diameter", Range(opening.DiameterMillimetres));
            Field(text, "annularGap", Range(opening.AnnularGapMillimetres));
            Field(text, "minimumClearance", Range(opening.MinimumClearanceMillimetres));
            Field(text, "openingSeparation", Range(opening.OpeningSeparationMillimetres));
            Field(text, "distanceToWallEdge", Range(opening.DistanceToWallEdgeMillimetres));
            Field(text, "distanceToOpenings", Range(opening.DistanceToOpeningsMillimetres));
            Field(text, "distanceToSlab", Range(opening.DistanceToSlabMillimetres));
            Field(text, "fill", opening.MaxPercentageFill.HasValue ? Number(opening.MaxPercentageFill.Value) : string.Empty);
            if (withNotes) Field(text, "notes", opening.Notes);
            return text.ToString();
        }

        // ---- the rest of the record ----

        private static string Requirement(InstallationRequirement requirement) {
            if (requirement == null) return string.Empty;
            var text = new StringBuilder(128);
            Field(text, "category", requirement.Category.ToString());
            Field(text, "text", requirement.Requirement);
            Field(text, "mandatory", requirement.IsMandatory ? "1" : "0");
            Field(text, "notes", requirement.Notes);
            return text.ToString();
        }

        /// <summary>
        /// A cited document by what it is, not where a copy happens to be kept: the local file path
        /// and the id are left out.
        /// </summary>
        private static string Document(EvidenceDocument document) {
            if (document == null) return string.Empty;
            var text = new StringBuilder(256);
            Field(text, "name", document.DocumentName);
            Field(text, "type", document.DocumentType.ToString());
            Field(text, "reference", document.DocumentReference);
            Field(text, "revision", document.Revision);
            Field(text, "issued", Date(document.IssueDate));
            Field(text, "issuer", document.IssuingBody);
            Field(text, "url", document.SourceUrl);
            Field(text, "checksum", document.Checksum);
            Field(text, "page", document.PageNumber.HasValue
                ? document.PageNumber.Value.ToString(CultureInfo.InvariantCulture)
                : string.Empty);
            Field(text, "drawing", document.DrawingReference);
            Field(text, "notes", document.Notes);
            return text.ToString();
        }

        // ---- encoding ----

        /// <summary>Each entry as its own field, in ordinal order, so the order they were listed in does not count.</summary>
        private static void Set(StringBuilder text, string name, List<string> entries) {
            entries.Sort(StringComparer.Ordinal);
            foreach (string entry in entries) Field(text, name, entry);
        }

        private static void Field(StringBuilder text, string name, string value) {
            // Escaping first keeps a value, or a nested row, from passing for the end of its field.
            text.Append(name).Append('\u001F')
                .Append((value ?? string.Empty)
                    .Replace("\\", "\\\\")
                    .Replace("\u001F", "\\u001f")
                    .Replace("\u001E", "\\u001e"))
                .Append('\u001E');
        }

        private static string Range(BoundedSpec spec) =>
            (spec.Minimum.HasValue ? Number(spec.Minimum.Value) : string.Empty) + ".."
            + (spec.Maximum.HasValue ? Number(spec.Maximum.Value) : string.Empty);

        private static string Number(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        private static string Date(DateTimeOffset? value) =>
            value.HasValue ? value.Value.UtcTicks.ToString(CultureInfo.InvariantCulture) : string.Empty;

        private static string Sha256(string content) {
            using (SHA256 hasher = SHA256.Create()) {
                byte[] bytes = hasher.ComputeHash(Encoding.UTF8.GetBytes(content));
                var hex = new StringBuilder(bytes.Length * 2);
                foreach (byte b in bytes) hex.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                return hex.ToString();
            }
        }
    }
}
