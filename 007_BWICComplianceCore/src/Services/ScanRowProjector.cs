/*
 * Converts a scan result into one readable row per opening configuration, keeping the result's
 * order. The outer Project loops over the configurations and hands each one to the inner Project,
 * which reads the opening and its host and fills each column from a private helper: Describe for
 * the opening size and the host construction, DescribeServices for the grouped services, Classify
 * for the row state and Explain for the note. Classify and Explain test different things on the
 * same configuration, so a row's state and its note are decided independently. Nothing is kept
 * between calls.
 */
using System;
using System.Collections.Generic;

using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Turns a scan's domain objects into rows a person can read.
    ///
    /// A scanned model holds openings whose hosts could not be read and services whose material was not
    /// established, so each row states which of those applies rather than reading as clear.
    ///
    /// Everything here is decided from values the model produced.
    /// </summary>
    public static class ScanRowProjector
    {
        public static IReadOnlyList<ScanOpeningRow> Project(ModelScanResult result)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            // Sized to the configuration count because the output is exactly one row per
            // configuration, in the same order.
            var rows = new List<ScanOpeningRow>(result.Configurations.Count);
            foreach (OpeningConfiguration configuration in result.Configurations)
            {
                rows.Add(Project(configuration));
            }
            return rows;
        }

        public static ScanOpeningRow Project(OpeningConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            BwicOpening opening = configuration.Opening;
            // The host may be null. Every helper that receives it here handles that case, so a row
            // is still produced for an opening with no host.
            HostConstruction host = configuration.Host;

            // The fire rating column reads "not stated" both when there is no host and when the
            // host has no fire rating value.
            return new ScanOpeningRow(
                opening.OpeningMark,
                opening.Ref,
                Describe(opening),
                Or(opening.LevelName),
                Describe(host),
                host?.FireRating?.ToString() ?? "not stated",
                DescribeServices(configuration),
                configuration.ServiceCount,
                Classify(configuration),
                Explain(configuration));
        }

        // ------------------------------------------------------------------ the state

        private static string Explain(OpeningConfiguration configuration)
        {
            // The checks run in priority order and the first one that applies is the whole note.
            // Host problems therefore hide service problems: an unconfident host with two unproven
            // services yields only the message about the guessed host.
            HostConstruction host = configuration.Host;

            if (host == null)
            {
                return "No host was identified, so no construction and no fire rating can be read.";
            }
            if (!host.IsConfident)
            {
                return "The host was guessed from the nearest face. Check it is the right wall or floor.";
            }
            if (host.StatesNoFireRating)
            {
                return "The model states this host is not fire rated.";
            }
            if (!host.HasUsableFireRating)
            {
                return "The host's fire rating could not be read. Usually a parameter mapping, not the model.";
            }

            // Counted over the same penetrations, so one penetration can add to both totals.
            int unproven = 0;
            int notEstablished = 0;
            foreach (Penetration penetration in configuration.OccupyingPenetrations)
            {
                if (penetration.Outcome == IntersectionOutcome.BoundingBoxOnly
                    || penetration.Outcome == IntersectionOutcome.GeometryFailed)
                {
                    unproven++;
                }
                if (!penetration.Service.Classification.IsMaterialEstablished)
                {
                    notEstablished++;
                }
            }

            // Unproven passage outranks unknown material. With 1 unproven and 3 not established,
            // the note is "1 service could not be proven to pass through." and the material count
            // is not mentioned.
            if (unproven > 0)
            {
                return Plural(unproven, "service") + " could not be proven to pass through.";
            }
            if (notEstablished > 0)
            {
                return Plural(notEstablished, "service")
                    + (notEstablished == 1 ? " has" : " have")
                    + " no established material, which is what a tested system's scope turns on.";
            }
            // Reached only when the host and every service raised no question, so a blank opening
            // is reported only when nothing else applies.
            if (configuration.IsBlank)
            {
                return "Nothing passes through this opening.";
            }

            // An empty note means nothing about this row is in question.
            return string.Empty;
        }

        /// <summary>
        /// The state is decided in this order: no host gives Blocked, then the configuration's own
        /// review flag gives NeedsReview, then a non-blank opening is Established and a blank one
        /// is Empty.
        /// </summary>
        private static ScanRowState Classify(OpeningConfiguration configuration)
        {
            if (configuration.Host == null)
            {
                return ScanRowState.Blocked;
            }
            if (configuration.NeedsReview)
            {
                return ScanRowState.NeedsReview;
            }
            if (!configuration.IsBlank)
            {
                return ScanRowState.Established;
            }
            return ScanRowState.Empty;
        }

        /// <summary>
        /// The services on a row, and what each one is made of.
        ///
        /// Services that read the same are grouped and counted, so repeated segments of one kind show
        /// as one description with a count rather than as a bare number.
        /// </summary>
        private static string DescribeServices(OpeningConfiguration configuration)
        {
            // A zero service count short-circuits to "none" without reading the penetrations.
            if (configuration.ServiceCount == 0)
            {
                return "none";
            }

            // Grouped by the description text, ignoring case. Two penetrations that read "A" and
            // one that reads "B" become "A ×2; B".
            var groups = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (Penetration penetration in configuration.OccupyingPenetrations)
            {
                ServiceClassificationResult service = penetration.Service.Classification;
                // When the material is established, the rule's detail text is preferred to the
                // material's name; otherwise the service is marked as having no established
                // material.
                string description = service.IsMaterialEstablished
                    ? service.Type + ", " + (service.Detail ?? service.Material.ToString())
                    : service.Type + ", material not established";

                groups[description] = groups.TryGetValue(description, out int count) ? count + 1 : 1;
            }

            var parts = new List<string>(groups.Count);
            foreach (KeyValuePair<string, int> group in groups)
            {
                parts.Add(group.Value == 1 ? group.Key : group.Key + " ×" + group.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            return string.Join("; ", parts);
        }

        // ------------------------------------------------------------------ wording

        private static string Describe(BwicOpening opening)
        {
            // A diameter wins over width and height, and a rectangular size is shown only when
            // both width and height are present; a width alone gives "size not stated".
            string size = opening.Diameter.HasValue
                ? "Ø" + Millimetres(opening.Diameter.Value)
                : opening.Width.HasValue && opening.Height.HasValue
                    ? Millimetres(opening.Width.Value) + " × " + Millimetres(opening.Height.Value)
                    : "size not stated";

            return opening.TypeName + "  (" + size + ")";
        }

        private static string Describe(HostConstruction host)
        {
            if (host == null)
            {
                return "not resolved";
            }

            return host.Thickness.HasValue
                ? host.Kind + ", " + Millimetres(host.Thickness.Value)
                : host.Kind.ToString();
        }

        /// <summary>
        /// The "0.#" format keeps at most one decimal and drops a zero fraction, so 100 becomes
        /// "100 mm" and 12.34 becomes "12.3 mm"; invariant culture fixes the decimal point.
        /// </summary>
        private static string Millimetres(Length length) =>
            length.Millimetres.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " mm";

        private static string Or(string value) => string.IsNullOrWhiteSpace(value) ? "not stated" : value;

        /// <summary>
        /// Only a count of exactly 1 is singular: 1 gives "1 service", 0 or 2 gives "0 services" or
        /// "2 services".
        /// </summary>
        private static string Plural(int count, string noun) =>
            count.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + noun + (count == 1 ? "" : "s");
    }
}
