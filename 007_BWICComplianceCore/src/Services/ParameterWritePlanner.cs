using System;
using System.Collections.Generic;
using System.Globalization;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Revit;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Turns what a run concluded into the parameter values written onto each opening. It applies
    /// the decision the run made and never makes one: every value is read off the assessed opening,
    /// the system behind it and the versions that made it.
    /// </summary>
    public sealed class ParameterWritePlanner
    {
        private readonly ParameterWriteSettings _settings;

        /// <summary>Creates a planner for the project's write-back settings.</summary>
        public ParameterWritePlanner(ParameterWriteSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        /// <summary>
        /// The plan for <paramref name="assessed"/>: one set of values per opening that can be
        /// written, in the parameters the settings switch on.
        /// </summary>
        /// <param name="assessed">The openings to write, in order.</param>
        /// <param name="names">Names for library ids; null writes the ids.</param>
        /// <param name="versions">What made the run; null takes each result's own stamp.</param>
        /// <param name="assessedUtc">When the run was made.</param>
        public ParameterWritePlan Plan(
            IReadOnlyList<AssessedOpening> assessed,
            LibraryNames names,
            VersionStamp versions,
            DateTimeOffset assessedUtc)
        {
            names = names ?? LibraryNames.Empty;
            IReadOnlyList<ParameterWriteMapping> mappings = _settings.Active();

            var parameters = new List<string>(mappings.Count);
            foreach (ParameterWriteMapping mapping in mappings)
            {
                parameters.Add(mapping.ParameterName.Trim());
            }

            var writes = new List<OpeningParameterWrites>();
            int linked = 0;
            int unidentified = 0;
            var seen = new HashSet<string>(StringComparer.Ordinal);

            if (assessed != null && mappings.Count > 0)
            {
                foreach (AssessedOpening opening in assessed)
                {
                    if (opening == null)
                    {
                        continue;
                    }

                    ElementRef reference = opening.Configuration.Opening.Ref;
                    if (reference != null && reference.IsFromLink)
                    {
                        linked++;
                        continue;
                    }

                    if (reference == null || string.IsNullOrWhiteSpace(reference.UniqueId))
                    {
                        unidentified++;
                        continue;
                    }

                    // One opening is written once, whatever the list repeats.
                    if (!seen.Add(reference.UniqueId))
                    {
                        continue;
                    }

                    var values = new List<ParameterValueWrite>(mappings.Count);
                    foreach (ParameterWriteMapping mapping in mappings)
                    {
                        values.Add(new ParameterValueWrite(
                            mapping.ParameterName.Trim(),
                            ValueOf(mapping.Field, opening, names, versions ?? opening.Result.Versions, assessedUtc)));
                    }

                    writes.Add(new OpeningParameterWrites(reference, opening.Configuration.Opening.OpeningMark, values));
                }
            }

            return new ParameterWritePlan(writes, parameters, linked, unidentified);
        }

        /// <summary>
        /// The text one field takes for one opening. An empty value clears the parameter, which is
        /// what a field with nothing to say should do to a value an earlier write left.
        /// </summary>
        internal static string ValueOf(
            ComplianceField field,
            AssessedOpening opening,
            LibraryNames names,
            VersionStamp versions,
            DateTimeOffset assessedUtc)
        {
            ComplianceResult result = opening.Result;
            TestedSystem reported = opening.ReportedSystem;

            switch (field)
            {
                case ComplianceField.Status:
                    return result.StatusText;
                case ComplianceField.Reason:
                    return result.Reason;
                case ComplianceField.ReasonCode:
                    return result.ReasonCode ?? string.Empty;
                case ComplianceField.TestedSystem:
                    return opening.Covering == null ? string.Empty : AuditTrailRecorder.Reference(opening.Covering);
                case ComplianceField.NearestSystem:
                    // Only where nothing covered the opening, so the two never name a system at once.
                    return opening.Covering == null && opening.Nearest != null
                        ? AuditTrailRecorder.Reference(opening.Nearest)
                        : string.Empty;
                case ComplianceField.Manufacturer:
                    return reported == null ? string.Empty : names.Manufacturer(reported.ManufacturerId);
                case ComplianceField.Product:
                    return reported == null ? string.Empty : Products(reported, names);
                case ComplianceField.EvidenceReference:
                    return reported == null ? string.Empty : Evidence(reported);
                case ComplianceField.ReviewStatus:
                    return reported == null ? string.Empty : LibraryRowProjector.Words(reported.LifecycleState);
                case ComplianceField.DatabaseVersion:
                    return versions == null ? string.Empty : versions.DatabaseVersion;
                case ComplianceField.RulesetVersion:
                    return versions == null ? string.Empty : versions.RulesetReference;
                case ComplianceField.PluginVersion:
                    return versions == null ? string.Empty : versions.PluginVersion;
                case ComplianceField.AssessmentDate:
                    return assessedUtc.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss'Z'", CultureInfo.InvariantCulture);
                case ComplianceField.ServiceCount:
                    return opening.Configuration.ServiceCount.ToString(CultureInfo.InvariantCulture);
                case ComplianceField.Services:
                    return AuditTrailRecorder.DescribeServices(opening.Configuration) ?? string.Empty;
                default:
                    // A field this version has no value for is cleared rather than guessed.
                    return string.Empty;
            }
        }

        private static string Products(TestedSystem system, LibraryNames names)
        {
            var products = new List<string>(system.ProductIds.Count);
            foreach (string id in system.ProductIds)
            {
                products.Add(names.Product(id));
            }

            return string.Join(", ", products);
        }

        private static string Evidence(TestedSystem system)
        {
            var documents = new List<string>(system.Evidence.Count);
            foreach (EvidenceDocument document in system.Evidence)
            {
                documents.Add(string.IsNullOrWhiteSpace(document.DocumentReference)
                    ? document.DocumentName ?? string.Empty
                    : document.DocumentReference.Trim());
            }

            return string.Join("; ", documents);
        }
    }
}
