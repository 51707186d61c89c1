using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Turns a finished run into the record that documents it: every opening with what was
    /// concluded, the checks that decided it, the system behind it and the versions that made it.
    /// It copies what the run concluded and decides nothing again, so a record is always of figures
    /// the user has seen.
    /// </summary>
    public static class AuditTrailRecorder
    {
        /// <summary>What every record says of itself.</summary>
        public const string Disclaimer =
            "A record of what the BWIC Compliance check concluded for this model, kept as evidence that the check was run. "
            + "\"Matches Tested System\" means the modelled configuration falls within the documented scope of a verified record "
            + "in the library; it is not a statement of legal compliance, and it does not replace inspection or professional judgement.";

        /// <summary>
        /// The record of <paramref name="assessed"/>, made by <paramref name="user"/> at
        /// <paramref name="recordedUtc"/>.
        /// </summary>
        /// <param name="assessed">The run's openings, in the order the run holds them.</param>
        /// <param name="names">Names for library ids; null records the ids.</param>
        /// <param name="versions">What made the run; null takes the stamp on the results, if any.</param>
        /// <param name="projectKey">The model's project key.</param>
        /// <param name="projectTitle">The model's title.</param>
        /// <param name="modelPath">The model file, or null when it was never saved.</param>
        /// <param name="revitVersion">The Revit version the model is open in, or null.</param>
        /// <param name="user">Who is recording.</param>
        /// <param name="recordedUtc">When.</param>
        /// <param name="parameterWrite">The write of these results into the model, or null when none was made.</param>
        /// <param name="acceptance">What the project accepted, in words, or null.</param>
        public static ComplianceAssessment Build(
            IReadOnlyList<AssessedOpening> assessed,
            LibraryNames names,
            VersionStamp versions,
            string projectKey,
            string projectTitle,
            string modelPath,
            string revitVersion,
            string user,
            DateTimeOffset recordedUtc,
            ParameterWriteSummary parameterWrite = null,
            string acceptance = null)
        {
            if (assessed == null)
            {
                throw new ArgumentNullException(nameof(assessed));
            }

            names = names ?? LibraryNames.Empty;
            var openings = new List<RecordedOpening>(assessed.Count);
            bool demo = false;
            foreach (AssessedOpening opening in assessed)
            {
                if (opening == null)
                {
                    continue;
                }

                // A run stamps each result as it is made, so the stamp stands in for a context
                // that carried none.
                versions = versions ?? opening.Result.Versions;
                demo |= opening.ReportedSystem != null && opening.ReportedSystem.IsDemoData;
                openings.Add(Record(opening, names));
            }

            string note = demo
                ? Disclaimer + " DEMO DATA — NOT FOR CONSTRUCTION: a placeholder record reached this assessment."
                : Disclaimer;

            return new ComplianceAssessment(
                IdFor(projectKey, recordedUtc),
                recordedUtc.ToUniversalTime(),
                user,
                projectKey,
                projectTitle,
                string.IsNullOrWhiteSpace(modelPath) ? null : modelPath,
                string.IsNullOrWhiteSpace(revitVersion) ? null : revitVersion,
                versions,
                openings,
                string.IsNullOrWhiteSpace(acceptance) ? null : acceptance.Trim(),
                parameterWrite,
                note);
        }

        /// <summary>
        /// The record's id: "BWIC-", the moment to the second, and four characters worked out from
        /// the project and the exact moment, so two projects recorded in the same second differ.
        /// </summary>
        private static string IdFor(string projectKey, DateTimeOffset recordedUtc)
        {
            DateTimeOffset utc = recordedUtc.ToUniversalTime();
            byte[] hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(
                    (projectKey ?? string.Empty) + "|" + utc.UtcTicks.ToString(CultureInfo.InvariantCulture)));
            }

            return "BWIC-" + utc.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + "-"
                + hash[0].ToString("x2", CultureInfo.InvariantCulture) + hash[1].ToString("x2", CultureInfo.InvariantCulture);
        }

        private static RecordedOpening Record(AssessedOpening opening, LibraryNames names)
        {
            OpeningConfiguration configuration = opening.Configuration;
            BwicOpening bwic = configuration.Opening;
            ComplianceResult result = opening.Result;
            TestedSystem reported = opening.ReportedSystem;

            var checks = new List<RecordedCheck>(result.Checks.Count);
            foreach (CheckOutcome check in result.Checks)
            {
                checks.Add(new RecordedCheck(
                    check.CriterionId,
                    check.Label,
                    check.Verdict.ToString(),
                    check.ModelValue,
                    check.SystemValue,
                    check.Message));
            }

            // Only the covering system's documents are evidence for this opening; a nearest
            // system that did not cover it proves nothing about it.
            var evidence = new List<string>();
            if (opening.Covering != null)
            {
                foreach (EvidenceDocument document in opening.Covering.Evidence)
                {
                    evidence.Add(EvidenceText(document));
                }
            }

            string uniqueId = bwic.Ref?.UniqueId;
            return new RecordedOpening(
                string.IsNullOrWhiteSpace(result.OpeningId) ? uniqueId : result.OpeningId,
                result.Status.ToString(),
                result.StatusText,
                result.Reason,
                result.ReasonCode,
                opening.Covering == null ? null : Reference(opening.Covering),
                DescribeConfiguration(configuration),
                bwic.Ref?.Id.ToString(CultureInfo.InvariantCulture),
                checks,
                evidence,
                reported == null ? null : names.Manufacturer(reported.ManufacturerId),
                string.IsNullOrWhiteSpace(bwic.LevelName) ? null : bwic.LevelName,
                DescribeHost(configuration.Host),
                configuration.Host?.FireRating?.ToString(),
                DescribeServices(configuration),
                uniqueId,
                bwic.Ref?.Source?.DisplayName);
        }

        /// <summary>A system as it is cited: its reference, or its id where it states none.</summary>
        internal static string Reference(TestedSystem system)
        {
            return string.IsNullOrWhiteSpace(system.SystemReference) ? system.Id : system.SystemReference;
        }

        /// <summary>The services through the opening, each by name and element id; null when there are none.</summary>
        internal static string DescribeServices(OpeningConfiguration configuration)
        {
            var services = new List<string>();
            foreach (Penetration penetration in configuration.OccupyingPenetrations)
            {
                services.Add(ServiceNaming.Describe(penetration));
            }

            return services.Count == 0 ? null : string.Join("; ", services);
        }

        /// <summary>The opening as modelled, in one line: shape, size, what it is in and what it carries.</summary>
        private static string DescribeConfiguration(OpeningConfiguration configuration)
        {
            BwicOpening bwic = configuration.Opening;
            var text = new StringBuilder();
            text.Append(LibraryRowProjector.Words(bwic.Shape)).Append(" opening");

            if (bwic.Diameter.HasValue)
            {
                text.Append(", Ø ").Append(bwic.Diameter.Value);
            }
            else if (bwic.Width.HasValue && bwic.Height.HasValue)
            {
                text.Append(", ").Append(Figure(bwic.Width.Value.Millimetres)).Append(" × ").Append(bwic.Height.Value);
            }
            else
            {
                text.Append(", size not stated");
            }

            string host = DescribeHost(configuration.Host);
            text.Append(host == null ? ", host not identified" : ", in " + host);

            // Each service's size too, so a service changed for a larger one is a different configuration.
            var sizes = new List<string>();
            foreach (Penetration penetration in configuration.OccupyingPenetrations)
            {
                string size = penetration.Service?.DescribeSize();
                sizes.Add(string.IsNullOrEmpty(size) ? "size not stated" : size);
            }

            int services = sizes.Count;
            text.Append(services == 0
                ? ", carrying no service"
                : (services == 1 ? ", carrying 1 service" : ", carrying " + services.ToString(CultureInfo.InvariantCulture) + " services")
                    + " (" + string.Join("; ", sizes) + ")");
            return text.ToString();
        }

        /// <summary>The host as modelled: its type, kind, material and thickness; null when none was found.</summary>
        private static string DescribeHost(HostConstruction host)
        {
            if (host == null)
            {
                return null;
            }

            var text = new StringBuilder();
            text.Append(string.IsNullOrWhiteSpace(host.TypeName) ? LibraryRowProjector.Words(host.Kind) : host.TypeName.Trim());
            text.Append(" (").Append(LibraryRowProjector.Words(host.Kind).ToLowerInvariant())
                .Append(", ").Append(LibraryRowProjector.Words(host.MaterialFamily).ToLowerInvariant());
            if (host.Thickness.HasValue)
            {
                text.Append(", ").Append(host.Thickness.Value);
            }

            return text.Append(')').ToString();
        }

        private static string EvidenceText(EvidenceDocument document)
        {
            string name = string.IsNullOrWhiteSpace(document.DocumentName) ? "Unnamed document" : document.DocumentName.Trim();
            return string.IsNullOrWhiteSpace(document.DocumentReference)
                ? name
                : name + " (" + document.DocumentReference.Trim() + ")";
        }

        private static string Figure(double millimetres)
        {
            return millimetres.ToString("0.#", CultureInfo.InvariantCulture);
        }
    }
}
