using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Presents a resolved library in the terms the estimator and the reviewer actually read: a manufacturer's
    /// name in place of its id, and a wall, a floor and a service described rather than dimensioned.
    /// </summary>
    /// <remarks>
    /// Everything here is derived from a <see cref="TestedSystem"/> the application has already resolved — it
    /// asserts nothing that record does not — and it is presentation only, so it reaches no check and approves
    /// nothing.
    /// </remarks>
    public static class LibraryRowProjector
    {
        /// <summary>What an absent value is shown as.</summary>
        /// <remarks>
        /// An empty cell would read as a mistake. Showing a <c>0</c> or a blank where a criterion is not asserted
        /// would read as a requirement of zero — and a zero is a real, checkable requirement, so it must not be what
        /// a missing number looks like.
        /// </remarks>
        public const string NotStated = "not stated";

        /// <summary>The installation requirements of <paramref name="system"/> as one readable line per requirement.</summary>
        /// <remarks>
        /// Mandatory requirements are marked with a solid bullet and recommendations with a hollow one, so a
        /// recommendation cannot be mistaken for a requirement a reviewer was asked to confirm.
        /// </remarks>
        public static IReadOnlyList<string> InstallationLines(TestedSystem system)
        {
            // A null system and a system with no requirements both give an empty list, and the
            // summary then turns that into an empty string rather than NotStated.
            if (system == null || system.InstallationRequirements.Count == 0) return Array.Empty<string>();

            var lines = new List<string>(system.InstallationRequirements.Count);
            foreach (var requirement in system.InstallationRequirements)
            {
                // The requirement text is trimmed, but a null Requirement would throw here,
                // because only the system and the list are checked for null.
                lines.Add((requirement.IsMandatory ? "• " : "◦ ")
                          + Words(requirement.Category) + ": " + requirement.Requirement.Trim());
            }
            return lines;
        }

        /// <summary>The installation requirements of <paramref name="system"/> on one line, separated by two spaces.</summary>
        /// <remarks>
        /// For the Library's one-row-per-system table, where the requirements can run to half a dozen entries and
        /// there is no room to give each its own line. Empty when the record states none.
        /// </remarks>
        public static string InstallationSummary(TestedSystem system)
        {
            var lines = InstallationLines(system);
            // Two spaces keep the bulleted entries apart on one line, since each entry already
            // contains a single space after its bullet and after its colon.
            return lines.Count == 0 ? string.Empty : string.Join("  ", lines);
        }

        /// <summary>Every system in <paramref name="view"/>, in presentation order.</summary>
        /// <exception cref="ArgumentNullException"><paramref name="view"/> is null.</exception>
        public static IReadOnlyList<LibraryRow> Project(LibraryView view, LibraryNames names = null)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            return Project(view.Systems, names);
        }

        /// <summary>Every system in <paramref name="systems"/>, with its disagreements flagged.</summary>
        /// <remarks>
        /// A copy whose content disagrees with the verified system it shares an id with carries the disagreement
        /// as a warning on its own row.
        /// </remarks>
        /// <exception cref="ArgumentNullException"><paramref name="systems"/> is null.</exception>
        public static IReadOnlyList<LibraryRow> Project(
            IReadOnlyList<TestedSystem> systems, LibraryNames names = null)
        {
            if (systems == null) throw new ArgumentNullException(nameof(systems));

            // Disagreements are worked out once over the whole list, because a copy can only be
            // compared with the verified system that shares its id when both are present.
            var disagreements = LibraryConsistency.Disagreements(systems);
            var rows = new List<LibraryRow>(systems.Count);
            foreach (var system in systems)
                rows.Add(Project(system, names, disagreements));
            return rows;
        }

        /// <summary>One system as a row.</summary>
        /// <exception cref="ArgumentNullException"><paramref name="system"/> is null.</exception>
        public static LibraryRow Project(TestedSystem system, LibraryNames names = null,
                                          IReadOnlyDictionary<string, string> disagreements = null)
        {
            if (system == null) throw new ArgumentNullException(nameof(system));
            // With no names supplied, every manufacturer and product id is shown exactly as stored
            // instead of throwing.
            var resolved = names ?? LibraryNames.Empty;

            return new LibraryRow(
                system: system,
                manufacturer: resolved.Manufacturer(system.ManufacturerId),

                systemReference: Text(system.SystemReference),
                title: system.Title,

                products: DescribeProducts(system, resolved),

                host: DescribeHosts(system),
                hostDetail: DetailHosts(system),
                fireRating: DescribeFireRatings(system),

                service: DescribeServices(system),
                serviceDetail: DetailServices(system),

                opening: DescribeOpening(system.OpeningSpec),

                evidence: DescribeEvidence(system),
                evidenceDetail: DetailEvidence(system),

                status: DescribeStatus(system),
                revision: "r" + system.Revision.ToString(CultureInfo.InvariantCulture),

                warnings: Warnings(system, disagreements));
        }

        /// <summary>Text as presented, or <see cref="NotStated"/> when the record carries none.</summary>
        public static string Text(string value) => string.IsNullOrWhiteSpace(value) ? NotStated : value.Trim();

        /// <summary>An enum member's camel-cased name split into words — <c>MildCarbonSteel</c> reads as "Mild / carbon steel".</summary>
        /// <remarks>
        /// The handful of names that are awkward or that carry meaning — a preposition, a brand abbreviation, a word
        /// that belongs with the adjective — are spelled out. Everything else splits uniformly, because a table of
        /// two-dozen values restated by hand is a table the next enum member silently falls back to a raw name in.
        /// </remarks>
        public static string Words(Enum value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // Both Unknown and Unstated map to NotStated, so a member that means "absent" reads
            // the same as a missing text value.
            var name = value.ToString() ?? string.Empty;

            if (name == "Unknown" || name == "Unstated") return NotStated;

            switch (name)
            {
                case "Pvc":  return "PVC";
                case "UPvc": return "uPVC";
                case "CPvc": return "CPVC";
                case "Pe":   return "PE";
                case "Pex":  return "PEX";
                case "Pp":   return "PP";
                case "Abs":  return "ABS";
                case "GenericMep":   return "Generic MEP";
                case "GenericPlastic": return "Plastic, unspecified";
                case "Hdpe": return "HDPE";
                case "Grp":  return "GRP";

                case "MildCarbonSteel":  return "Mild / carbon steel";
                case "CltMassTimber":    return "CLT / mass timber";
                case "PlywoodOsb":       return "Plywood / OSB";
                case "Plasterboard":     return "Plasterboard / gypsum board";
                case "FireRatedPlasterboard": return "Fire-rated plasterboard";
                case "FireRatedBoard":   return "Fire-rated board";

                case "PostTensionedConcrete":        return "Post-tensioned concrete";
                case "CompositeMetalDeckConcrete":   return "Composite metal deck + concrete";
                case "ConcreteBeamAndBlock":         return "Concrete beam & block";
                case "ConcreteWithPlasterboardLining": return "Concrete + plasterboard lining";
                case "CompositeSandwichPanel":       return "Composite / sandwich panel";
                case "BuiltUpRoof":                  return "Built-up roof";

                case "TimberStudPlasterboard": return "Timber stud + plasterboard";
                case "FlexiblePlasterboardStud": return "Metal stud + plasterboard";
                case "RigidPlasterboardStud":  return "Rigid stud + plasterboard";
                // Any member not listed here falls through to the uniform split, so a new enum
                // member still reads as words and never as a raw name.
                default: return SplitWords(name);
            }
        }

        private static string SplitWords(string name)
        {
            var builder = new System.Text.StringBuilder(name.Length + 6);
            for (var index = 0; index < name.Length; index++)
            {
                var c = name[index];
                // A break before an upper-case letter that does not itself follow one: "FireRating" → "Fire rating",
                // "NMax" stays "NMax" — a run of capitals is an acronym, not two words.
                if (index > 0 && char.IsUpper(c) && !char.IsUpper(name[index - 1]))
                    builder.Append(' ').Append(char.ToLowerInvariant(c));
                else
                    builder.Append(c);
            }
            return builder.ToString();
        }

        private static string DescribeProducts(TestedSystem system, LibraryNames names)
        {
            if (system.ProductIds.Count == 0) return NotStated;
            var described = new List<string>(system.ProductIds.Count);
            foreach (var id in system.ProductIds) described.Add(names.Product(id));
            return string.Join(", ", described);
        }

        /// <summary>The host a system is tested against, described in the words an estimator would use.</summary>
        private static string DescribeHosts(TestedSystem system)
        {
            if (system.HostSpecs.Count == 0) return NotStated;

            var description = DescribeHost(system.HostSpecs[0]);
            // Only the first host is described. With three hosts the result is the description
            // followed by " (+2 more)", and the full list goes in DetailHosts.
            return system.HostSpecs.Count == 1 ? description : description + " (+" + (system.HostSpecs.Count - 1).ToString(CultureInfo.InvariantCulture) + " more)";
        }

        private static string DescribeHost(HostSpec host)
        {
            var description = new System.Text.StringBuilder(48);
            // Unknown rigidity and unknown material are left out instead of printing "not stated",
            // so the short form shows only what the record actually asserts. Host kind is always
            // printed.
            if (host.Rigidity != RigidityClass.Unstated) description.Append(Words(host.Rigidity)).Append(' ');
            description.Append(Words(host.HostKind));
            if (host.MaterialFamily != HostMaterialFamily.Unknown)
                description.Append(", ").Append(Words(host.MaterialFamily));
            // The short form skips an unbounded thickness, but the detail view always prints
            // Describe for it, so the detail shows whatever Describe produces for an unbounded
            // range.
            if (!host.ThicknessMillimetres.IsUnbounded)
                description.Append(", ").Append(host.ThicknessMillimetres.Describe("mm"));
            return description.ToString();
        }

        private static string DetailHosts(TestedSystem system)
        {
            if (system.HostSpecs.Count == 0) return "The record states no host construction, so there is nothing for the matcher to compare a wall or floor against.";

            var detail = new System.Text.StringBuilder(128);
            foreach (var host in system.HostSpecs)
            {
                detail.Append("• ").Append(DescribeHost(host))
                      .Append(" — thickness ").Append(host.ThicknessMillimetres.Describe("mm"))
                      .Append(", fire rating ").Append(Text(host.RequiredFireRatingText));
                if (!string.IsNullOrWhiteSpace(host.Notes)) detail.Append(" — ").Append(host.Notes);
                detail.Append(Environment.NewLine);
            }
            return detail.ToString().TrimEnd();
        }

        private static string DescribeFireRatings(TestedSystem system)
        {
            var ratings = new List<string>();
            foreach (var host in system.HostSpecs)
            {
                // Ratings are trimmed and deduplicated without regard to case, so hosts rated "EI
                // 60" and "ei 60" appear once, spelled as in the first host that carries it.
                if (string.IsNullOrWhiteSpace(host.RequiredFireRatingText)) continue;
                var rating = host.RequiredFireRatingText.Trim();
                if (!ContainsIgnoringCase(ratings, rating)) ratings.Add(rating);
            }
            return ratings.Count == 0 ? NotStated : string.Join(", ", ratings);
        }

        private static bool ContainsIgnoringCase(List<string> values, string value)
        {
            foreach (var existing in values)
                if (string.Equals(existing, value, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        // ---- services -------------------------------------------------

        private static string DescribeServices(TestedSystem system)
        {
            if (system.ServiceSpecs.Count == 0) return NotStated;
            var description = DescribeService(system.ServiceSpecs[0]);
            return system.ServiceSpecs.Count == 1 ? description : description + " (+" + (system.ServiceSpecs.Count - 1).ToString(CultureInfo.InvariantCulture) + " more)";
        }

        private static string DescribeService(ServiceSpec service)
        {
            var description = new System.Text.StringBuilder(48);
            description.Append(Words(service.ServiceType));

            // Free-text material detail takes priority over the enum material, so the record's own
            // wording wins when both are present.
            if (!string.IsNullOrWhiteSpace(service.MaterialDetail))
                description.Append(", ").Append(service.MaterialDetail.Trim());
            else if (service.Material != ServiceMaterial.Unknown)
                description.Append(", ").Append(Words(service.Material));

            var size = DescribeSize(service);
            if (size.Length > 0) description.Append(", ").Append(size);
            return description.ToString();
        }

        /// <summary>A service's size, whether it is quoted by outside diameter or by width and height.</summary>
        private static string DescribeSize(ServiceSpec service)
        {
            // Outside diameter takes priority. Width and height are used only when no diameter is
            // bounded, so a service that has both is described as round.
            if (!service.OuterDiameterMillimetres.IsUnbounded)
                return "Ø " + service.OuterDiameterMillimetres.Describe("mm");

            var hasWidth = !service.WidthMillimetres.IsUnbounded;
            var hasHeight = !service.HeightMillimetres.IsUnbounded;
            if (hasWidth && hasHeight)
                return service.WidthMillimetres.Describe(string.Empty).Trim() + " × " + service.HeightMillimetres.Describe("mm");
            if (hasWidth) return "width " + service.WidthMillimetres.Describe("mm");
            if (hasHeight) return "height " + service.HeightMillimetres.Describe("mm");
            // An empty string rather than NotStated lets DescribeService leave out the size
            // together with its separating comma.
            return string.Empty;
        }

        private static string DetailServices(TestedSystem system)
        {
            if (system.ServiceSpecs.Count == 0) return "The record states no penetrating service, so it cannot be matched to anything passing through an opening.";

            var detail = new System.Text.StringBuilder(160);
            foreach (var service in system.ServiceSpecs)
            {
                detail.Append("• ").Append(DescribeService(service)).Append(Environment.NewLine)
                      .Append("    outside diameter ").Append(service.OuterDiameterMillimetres.Describe("mm"))
                      .Append("; width ").Append(service.WidthMillimetres.Describe("mm"))
                      .Append("; height ").Append(service.HeightMillimetres.Describe("mm"))
                      .Append("; wall thickness ").Append(service.WallThicknessMillimetres.Describe("mm")).Append(Environment.NewLine);

                detail.Append("    services permitted per opening: ")
                      .Append(service.MaxServicesPerOpening.HasValue
                                  ? service.MaxServicesPerOpening.Value.ToString(CultureInfo.InvariantCulture)
                                  : NotStated)
                      .Append(Environment.NewLine);

                detail.Append("    MEP clearance (distance from services): ")
                      .Append(service.ServiceSeparationMillimetres.IsUnbounded
                                  ? NotStated
                                  : service.ServiceSeparationMillimetres.Describe("mm"))
                      .Append(Environment.NewLine);

                // The line is written only when the list is empty; otherwise the loop below writes
                // one line for each insulation entry.
                if (service.Insulation.Count == 0)
                    detail.Append("    insulation: ").Append(NotStated).Append(Environment.NewLine);

                foreach (var insulation in service.Insulation)
                {
                    detail.Append("    insulation ").Append(Words(insulation.Requirement).ToLowerInvariant());
                    if (insulation.Kind.HasValue) detail.Append(" — ").Append(Words(insulation.Kind.Value));
                    if (!insulation.ThicknessMillimetres.IsUnbounded)
                        detail.Append(", ").Append(insulation.ThicknessMillimetres.Describe("mm"));
                    if (insulation.Continuity != InsulationContinuity.Unknown)
                        detail.Append(", ").Append(Words(insulation.Continuity));
                    detail.Append(Environment.NewLine);
                }
            }
            return detail.ToString().TrimEnd();
        }

        // ---- opening, evidence, status --------------------------------

        private static string DescribeOpening(OpeningSpec opening)
        {
            var parts = new List<string>(5);
            if (opening.Shape != OpeningShape.Unknown) parts.Add(Words(opening.Shape));
            if (!opening.DiameterMillimetres.IsUnbounded) parts.Add("Ø " + opening.DiameterMillimetres.Describe("mm"));
            if (!opening.WidthMillimetres.IsUnbounded) parts.Add("width " + opening.WidthMillimetres.Describe("mm"));
            if (!opening.HeightMillimetres.IsUnbounded) parts.Add("height " + opening.HeightMillimetres.Describe("mm"));

            if (!opening.MinimumClearanceMillimetres.IsUnbounded) parts.Add("minimum clearance " + opening.MinimumClearanceMillimetres.Describe("mm"));
            if (!opening.AnnularGapMillimetres.IsUnbounded) parts.Add("annular gap " + opening.AnnularGapMillimetres.Describe("mm"));
            if (opening.MaxPercentageFill.HasValue)
                parts.Add("fill up to " + (opening.MaxPercentageFill.Value * 100.0).ToString("0.#", CultureInfo.InvariantCulture) + "%");

            return parts.Count == 0 ? NotStated : string.Join(", ", parts);
        }

        private static string DescribeEvidence(TestedSystem system)
        {
            var basis = Words(system.EvidenceBasis);
            if (system.Evidence.Count == 0) return basis + " — no document cited";
            return basis + " — " + system.Evidence.Count.ToString(CultureInfo.InvariantCulture)
                   + (system.Evidence.Count == 1 ? " document" : " documents");
        }

        private static string DetailEvidence(TestedSystem system)
        {
            // The wording here matches the rule that a record with no cited evidence cannot be
            // verified until a document is attached.
            if (system.Evidence.Count == 0) return "No document is cited. Nothing here can be checked against a source, and the record cannot be verified until one is attached.";

            var detail = new System.Text.StringBuilder(160);
            foreach (var evidence in system.Evidence)
            {
                detail.Append("• ").Append(Words(evidence.DocumentType)).Append(": ").Append(evidence.DocumentName);
                if (!string.IsNullOrWhiteSpace(evidence.DocumentReference)) detail.Append(" (").Append(evidence.DocumentReference).Append(')');
                if (!string.IsNullOrWhiteSpace(evidence.IssuingBody)) detail.Append(", issued by ").Append(evidence.IssuingBody);
                if (evidence.IssueDate.HasValue) detail.Append(", ").Append(evidence.IssueDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                if (evidence.PageNumber.HasValue) detail.Append(", p.").Append(evidence.PageNumber.Value.ToString(CultureInfo.InvariantCulture));
                detail.Append(Environment.NewLine);
            }
            return detail.ToString().TrimEnd();
        }

        private static string DescribeStatus(TestedSystem system)
        {
            var state = Words(system.LifecycleState);
            // Demo data is reported ahead of any approval mismatch, so a demo record never shows
            // the "content changed" suffix.
            if (system.IsDemoData) return state + " — demo data";

            // A "verified" word over content nobody signed off must not mislead an estimator choosing between systems.
            if (system.LifecycleState == LifecycleState.Verified && !TestedSystemHash.MatchesApproval(system))
                return state + " — content changed since approval";

            return state;
        }

        private static IReadOnlyList<string> Warnings(
            TestedSystem system, IReadOnlyDictionary<string, string> disagreements)
        {
            var warnings = new List<string>();

            // The disagreement is listed first so it leads the row's warnings. Only systems whose
            // id appears in the dictionary get one.
            if (disagreements != null && disagreements.TryGetValue(system.Id, out var disagreement))
                warnings.Add(disagreement);

            if (system.IsDemoData)
                warnings.Add("DEMO DATA — NOT FOR CONSTRUCTION. This record asserts no technical values and can never be matched.");
            if (system.DataProvenance == DataProvenance.AiExtractedUnverified)
                warnings.Add("AI EXTRACTED — REQUIRES HUMAN VERIFICATION. Every value must be checked against the source document.");
            if (system.Evidence.Count == 0) warnings.Add("No evidence document is cited.");
            if (system.HostSpecs.Count == 0) warnings.Add("No host construction is stated.");
            if (system.ServiceSpecs.Count == 0) warnings.Add("No penetrating service is stated.");
            // This matches the condition in DescribeStatus, so the status suffix and the warning
            // always appear together.
            if (system.LifecycleState == LifecycleState.Verified && !TestedSystemHash.MatchesApproval(system))
                warnings.Add("The content does not match what was approved. What the reviewer signed off is not what this record now says.");
            if (system.EvidenceBasis == EvidenceBasis.EngineeringJudgement)
                warnings.Add("An engineering judgement is a professional opinion about a case nobody tested. It is never selected automatically.");
            return warnings;
        }
    }

    /// <summary>
    /// Turns the raw ids a row carries into the names a person reads.
    /// </summary>
    /// <remarks>
    /// Every id is treated as opaque and is displayed verbatim when no name is known for it. It is never parsed.
    /// </remarks>
    public sealed class LibraryNames
    {
        /// <summary>
        /// Ids are matched without regard to case, and a later entry with the same id replaces an
        /// earlier one, so the last name supplied is the one shown.
        /// </summary>
        private readonly Dictionary<string, string> _manufacturers =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _products =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public LibraryNames(IReadOnlyList<Manufacturer> manufacturers = null,
                            IReadOnlyList<Product> products = null)
        {
            if (manufacturers != null)
                foreach (var manufacturer in manufacturers) _manufacturers[manufacturer.Id] = manufacturer.Name;
            if (products != null)
                foreach (var product in products) _products[product.Id] = product.Name;
        }

        public string Manufacturer(string id) =>
            string.IsNullOrWhiteSpace(id) ? "not stated"
                : _manufacturers.TryGetValue(id, out var name) ? name : id;

        public string Product(string id) =>
            string.IsNullOrWhiteSpace(id) ? "not stated"
                : _products.TryGetValue(id, out var name) ? name : id;

        public static LibraryNames Empty { get; } = new LibraryNames();
    }

    /// <summary>One library system, presented.</summary>
    public sealed class LibraryRow
    {
        public LibraryRow(
            TestedSystem system, string manufacturer, string systemReference, string title,
            string products, string host, string hostDetail, string fireRating,
            string service, string serviceDetail, string opening,
            string evidence, string evidenceDetail, string status, string revision,
            IReadOnlyList<string> warnings)
        {
            System = system ?? throw new ArgumentNullException(nameof(system));
            Manufacturer = manufacturer;
            SystemReference = systemReference;
            Title = title;
            Products = products;
            Host = host;
            HostDetail = hostDetail;
            FireRating = fireRating;
            Service = service;
            ServiceDetail = serviceDetail;
            Opening = opening;
            Evidence = evidence;
            EvidenceDetail = evidenceDetail;
            Status = status;
            Revision = revision;
            // A null warning list becomes an empty array so that HasWarnings and callers can
            // always read Count.
            Warnings = warnings ?? global::System.Array.Empty<string>();
        }

        public TestedSystem System { get; }

        public string Manufacturer { get; }
        public string SystemReference { get; }
        public string Title { get; }
        public string Products { get; }

        /// <summary>The first host construction, described, with a count of any others.</summary>
        public string Host { get; }
        /// <summary>Every host construction, each with its own thickness, fire rating and notes.</summary>
        public string HostDetail { get; }

        public string FireRating { get; }

        /// <summary>The first service, with its type, material and size, and a count of any others.</summary>
        public string Service { get; }
        /// <summary>Every service, each with its own sizes, MEP clearance and insulation.</summary>
        public string ServiceDetail { get; }

        public string Opening { get; }

        public string Evidence { get; }
        public string EvidenceDetail { get; }

        public string Status { get; }
        public string Revision { get; }

        /// <summary>Every warning about this row, ready to display.</summary>
        public IReadOnlyList<string> Warnings { get; }

        public bool IsDemoData => System.IsDemoData;

        /// <summary>The flag the UI must branch on — it never re-evaluates the lifecycle itself.</summary>
        public bool IsMatchable => System.IsAvailableForAutomaticMatching;

        /// <summary>The plain reason, or <c>null</c> when the row could be matched.</summary>
        public string UnavailabilityReason => System.DescribeUnavailability();

        public bool HasWarnings => Warnings.Count > 0;

        public override string ToString() => SystemReference + " — " + Manufacturer + " — " + Status;
    }
}
