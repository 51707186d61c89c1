using System;
using System.Collections.Generic;
using System.Globalization;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// What is wrong with one tested system, in the words its author has to act on.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>Errors</b> are things no record may carry whatever its state: no id, title or manufacturer,
    /// a revision below 1, a validity that ends before it starts, a range whose minimum is above its
    /// maximum, a fill outside (0, 1], a service count below 1, a product listed twice, an empty
    /// requirement or document name, and a demo record marked verified. The library refuses to store
    /// any of them.
    /// </para>
    /// <para>
    /// <b>Strict for approval.</b> A draft may still be incomplete, so a record that cites no
    /// document, or states no host or no service, is only warned about. When the record is about to
    /// be reviewed the same gaps are errors: there would be nothing to check it against.
    /// </para>
    /// </remarks>
    public static class TestedSystemValidator {
        /// <summary>
        /// Every problem with <paramref name="system"/>, errors and warnings together, in the order
        /// the record is read. Empty when there is none.
        /// </summary>
        /// <param name="system">The record to check.</param>
        /// <param name="strictForApproval">True when the record is about to be reviewed, which turns missing evidence, hosts or services into errors.</param>
        public static IReadOnlyList<ValidationProblem> Validate(TestedSystem system, bool strictForApproval) {
            if (system == null) throw new ArgumentNullException(nameof(system));

            var problems = new List<ValidationProblem>();
            string name = string.IsNullOrWhiteSpace(system.Id) ? "The record" : "'" + system.Id + "'";

            if (string.IsNullOrWhiteSpace(system.Id))
                problems.Add(ValidationProblem.Error("id", "The record has no id, so nothing can refer to it."));
            if (string.IsNullOrWhiteSpace(system.Title))
                problems.Add(ValidationProblem.Error("title", name + " has no title."));
            if (string.IsNullOrWhiteSpace(system.ManufacturerId))
                problems.Add(ValidationProblem.Error("manufacturerId", name + " names no manufacturer."));
            if (system.Revision < 1)
                problems.Add(ValidationProblem.Error("revision",
                    name + " is at revision " + system.Revision.ToString(CultureInfo.InvariantCulture)
                    + "; revisions are numbered from 1."));
            if (system.ValidFrom.HasValue && system.ValidTo.HasValue && system.ValidTo.Value < system.ValidFrom.Value)
                problems.Add(ValidationProblem.Error("validTo",
                    name + " stops applying on " + Day(system.ValidTo.Value) + ", before it starts on "
                    + Day(system.ValidFrom.Value) + "."));
            if (system.IsDemoData && system.LifecycleState == LifecycleState.Verified)
                problems.Add(ValidationProblem.Error("lifecycleState",
                    "DEMO DATA — NOT FOR CONSTRUCTION. A demo record asserts no technical values and is never verified."));

            CheckProducts(system, name, problems);
            CheckHosts(system, name, strictForApproval, problems);
            CheckServices(system, name, strictForApproval, problems);
            CheckOpening(system.OpeningSpec, name, problems);
            CheckRequirements(system, name, problems);
            CheckEvidence(system, name, strictForApproval, problems);

            return problems;
        }

        /// <summary>True when any of <paramref name="problems"/> is an error.</summary>
        public static bool HasErrors(IReadOnlyList<ValidationProblem> problems) {
            if (problems == null) return false;
            foreach (ValidationProblem problem in problems)
                if (problem != null && problem.IsError) return true;
            return false;
        }

        private static void CheckProducts(TestedSystem system, string name, List<ValidationProblem> problems) {
            // The products are a set; the library keeps one link per product.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (string product in system.ProductIds) {
                if (string.IsNullOrWhiteSpace(product))
                    problems.Add(ValidationProblem.Error("productIds", name + " lists a product with no id."));
                else if (!seen.Add(product))
                    problems.Add(ValidationProblem.Error("productIds",
                        name + " lists product '" + product + "' more than once."));
            }
        }

        private static void CheckHosts(
            TestedSystem system, string name, bool strict, List<ValidationProblem> problems) {
            if (system.HostSpecs.Count == 0)
                problems.Add(Gap(strict, "hostSpecs",
                    name + " states no host construction, so there is nothing to compare a wall or floor against."));

            for (int index = 0; index < system.HostSpecs.Count; index++) {
                HostSpec host = system.HostSpecs[index];
                string row = Row("Host", host?.Id, index);
                if (host == null) {
                    problems.Add(ValidationProblem.Error("hostSpecs", row + " of " + name + " is empty."));
                    continue;
                }
                Inverted(host.ThicknessMillimetres, row + " thickness", problems, "hostSpecs");
            }
        }

        private static void CheckServices(
            TestedSystem system, string name, bool strict, List<ValidationProblem> problems) {
            if (system.ServiceSpecs.Count == 0)
                problems.Add(Gap(strict, "serviceSpecs",
                    name + " states no penetrating service, so it cannot be matched to anything passing through an opening."));

            for (int index = 0; index < system.ServiceSpecs.Count; index++) {
                ServiceSpec service = system.ServiceSpecs[index];
                string row = Row("Service", service?.Id, index);
                if (service == null) {
                    problems.Add(ValidationProblem.Error("serviceSpecs", row + " of " + name + " is empty."));
                    continue;
                }

                Inverted(service.OuterDiameterMillimetres, row + " outside diameter", problems, "serviceSpecs");
                Inverted(service.WidthMillimetres, row + " width", problems, "serviceSpecs");
                Inverted(service.HeightMillimetres, row + " height", problems, "serviceSpecs");
                Inverted(service.WallThicknessMillimetres, row + " wall thickness", problems, "serviceSpecs");
                Inverted(service.ServiceSeparationMillimetres, row + " separation between services", problems, "serviceSpecs");

                if (service.MaxServicesPerOpening.HasValue && service.MaxServicesPerOpening.Value < 1)
                    problems.Add(ValidationProblem.Error("serviceSpecs",
                        row + " allows at most " + service.MaxServicesPerOpening.Value.ToString(CultureInfo.InvariantCulture)
                        + " services per opening, which no opening carrying it could meet."));

                for (int rule = 0; rule < service.Insulation.Count; rule++) {
                    InsulationSpecRule insulation = service.Insulation[rule];
                    string ruleRow = Row("Insulation rule", insulation?.Id, rule) + " of " + row;
                    if (insulation == null) {
                        problems.Add(ValidationProblem.Error("serviceSpecs", ruleRow + " is empty."));
                        continue;
                    }
                    Inverted(insulation.ThicknessMillimetres, ruleRow + " thickness", problems, "serviceSpecs");
                }
            }
        }

        private static void CheckOpening(OpeningSpec opening, string name, List<ValidationProblem> problems) {
            Inverted(opening.WidthMillimetres, "The opening width", problems, "openingSpec");
            Inverted(opening.HeightMillimetres, "The opening height", problems, "openingSpec");
            Inverted(opening.DiameterMillimetres, "The opening diameter", problems, "openingSpec");
            Inverted(opening.AnnularGapMillimetres, "The annular gap", problems, "openingSpec");
            Inverted(opening.MinimumClearanceMillimetres, "The minimum clearance", problems, "openingSpec");
            Inverted(opening.OpeningSeparationMillimetres, "The separation between openings", problems, "openingSpec");
            Inverted(opening.DistanceToWallEdgeMillimetres, "The distance to a free edge", problems, "openingSpec");
            Inverted(opening.DistanceToOpeningsMillimetres, "The distance to other openings", problems, "openingSpec");
            Inverted(opening.DistanceToSlabMillimetres, "The distance to a slab", problems, "openingSpec");

            // A fill is a fraction of the opening: 60% is 0.6, and 0 would admit no service at all.
            if (opening.MaxPercentageFill.HasValue
                && !(opening.MaxPercentageFill.Value > 0.0 && opening.MaxPercentageFill.Value <= 1.0))
                problems.Add(ValidationProblem.Error("openingSpec",
                    name + " states a largest fill of "
                    + opening.MaxPercentageFill.Value.ToString("0.###", CultureInfo.InvariantCulture)
                    + ". A fill is a fraction of the opening, greater than 0 and at most 1 — 60% is 0.6."));
        }

        private static void CheckRequirements(TestedSystem system, string name, List<ValidationProblem> problems) {
            for (int index = 0; index < system.InstallationRequirements.Count; index++) {
                InstallationRequirement requirement = system.InstallationRequirements[index];
                if (requirement == null || string.IsNullOrWhiteSpace(requirement.Requirement))
                    problems.Add(ValidationProblem.Error("installationRequirements",
                        Row("Installation requirement", requirement?.Id, index) + " of " + name + " states nothing."));
            }
        }

        private static void CheckEvidence(
            TestedSystem system, string name, bool strict, List<ValidationProblem> problems) {
            if (system.Evidence.Count == 0)
                problems.Add(Gap(strict, "evidence",
                    name + " cites no evidence document, so nothing in it can be checked against a source."));

            for (int index = 0; index < system.Evidence.Count; index++) {
                EvidenceDocument document = system.Evidence[index];
                if (document == null || string.IsNullOrWhiteSpace(document.DocumentName))
                    problems.Add(ValidationProblem.Error("evidence",
                        Row("Document", document?.Id, index) + " of " + name
                        + " has no name, so a reviewer cannot tell what it is."));
            }
        }

        /// <summary>An error when the record is about to be reviewed, a warning while it is a draft.</summary>
        private static ValidationProblem Gap(bool strict, string field, string message) =>
            strict ? ValidationProblem.Error(field, message) : ValidationProblem.Warning(field, message);

        /// <summary>A range running from its minimum down to a smaller maximum matches nothing.</summary>
        private static void Inverted(BoundedSpec spec, string what, List<ValidationProblem> problems, string field) {
            if (spec.IsFullyBounded && spec.Minimum.Value > spec.Maximum.Value)
                problems.Add(ValidationProblem.Error(field,
                    what + " runs from " + Number(spec.Minimum.Value) + " down to " + Number(spec.Maximum.Value)
                    + ", which matches nothing."));
        }

        /// <summary>A row by its id, or by its position (from 1) when it has none.</summary>
        private static string Row(string kind, string id, int index) =>
            string.IsNullOrWhiteSpace(id)
                ? kind + " " + (index + 1).ToString(CultureInfo.InvariantCulture)
                : kind + " " + id;

        private static string Number(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        private static string Day(DateTimeOffset value) => value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}
