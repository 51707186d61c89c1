/*
 * Renders a completed model scan as report text in four forms: a short headline, a full plain-text
 * detail, titled sections carrying badges and severities, and a row of headline tiles. BuildDetail
 * is built on BuildSections: it joins the sections through ReportSections.ToText and then adds the
 * detection writer's own detail. Each section body is written by a private Append helper into a
 * fresh StringBuilder handed over by Add, which trims the text and drops the section if nothing
 * was written. Most figures are read from the result's properties and counting methods; the
 * containment, fire-rating and service-by-kind tallies are counted here by walking
 * result.Configurations. The class keeps no state between calls.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Reporting;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Platform;
using BWICCompliance.Core.Ports.Revit;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// This is the scan's business report — what the model says, what came back
    /// unanswered, and what the scan did not cover.
    ///
    /// Deliberately thin. It owns NONE of the arithmetic: the counts, the grouping
    /// and the order all live on <see cref="ModelScanResult"/>, so the cards and
    /// this write-up can never disagree about how many services or hosts there
    /// are. This class only renders that foundation one way
    /// (<see cref="BuildHeadline"/> and <see cref="BuildDetail"/>) or as
    /// structured sections and tiles (<see cref="BuildSections"/> and
    /// <see cref="BuildTiles"/>) — it names no UI framework.
    ///
    /// What is a warning and what is not is decided HERE rather than in a view,
    /// so the same ruling reaches every framework that renders the report.
    /// </summary>
    public static class ScanReportWriter
    {
        /// <summary>
        /// The short version, written for somebody who has never seen the tool.
        /// </summary>
        public static string BuildHeadline(ModelScanResult result)
        {
            // The argument is checked before anything is read, so a null result fails here rather
            // than partway through the text.
            if (result == null) throw new System.ArgumentNullException(nameof(result));

            // With no openings, none of the service, host or material figures apply, so the
            // detection writer's headline is used instead. The unreadable-source warning still
            // goes in front of it, so a missing linked model is not hidden behind an empty-looking
            // result.
            if (result.OpeningCount == 0)
                return DescribeUnreadableSources(result) + DetectionReportWriter.BuildHeadline(result.Detection);

            var content = new StringBuilder();

            // DescribeUnreadableSources returns an empty string when every source was read, so it
            // can be appended unconditionally and the warning always leads.
            content.Append(DescribeUnreadableSources(result));
            content.Append(Plural(result.PenetrationCount, "service", "services"));
            content.Append(" found in ");
            // Openings that hold a service are the total minus the blank ones: 1 service, 10
            // openings and 3 blank gives "1 service found in 7 openings; 3 openings carry no
            // service."
            content.Append(Plural(result.OpeningCount - result.BlankOpeningCount, "opening", "openings"));
            content.Append("; ");
            content.Append(result.BlankOpeningCount.ToString(CultureInfo.InvariantCulture));
            content.AppendLine(" openings carry no service.");
            content.AppendLine();

            // The insulation paragraph appears only when at least one opening has interrupted
            // insulation. Plural is given upper-case forms here, so a count of 1 reads "AT 1
            // OPENING".
            if (result.InterruptedInsulationCount > 0)
            {
                content.Append("INSULATION INTERRUPTED AT ");
                content.Append(Plural(result.InterruptedInsulationCount, "OPENING", "OPENINGS"));
                content.AppendLine(".");
                content.AppendLine("  The insulated service is larger than the hole it passes through, so the insulation cannot be");
                content.AppendLine("  continuous and the seal is formed against the bare service. That is a different arrangement");
                content.AppendLine("  from a continuously insulated one, and a tested system documented for one does not cover the");
                content.AppendLine("  other. Each of these openings needs a system documented for an interrupted insulation.");
                content.AppendLine();
            }

            // These six counts decide which closing paragraph is written. When their sum is zero,
            // nothing in the scan was left unestablished.
            int unresolved = result.UnresolvedHostCount;
            int guessed = result.GuessedHostCount;
            int failed = result.GeometryFailureCount;
            int probable = result.UnprovenIntersectionCount;
            int unreadable = result.HostsWithoutUsableFireRating;
            int unmatchable = result.ServicesWithoutMaterial;

            // There are three possible endings. Everything is established and every source was
            // read; everything is established but a source was unread; or at least one count is
            // non-zero and the list is printed. For example, 0, 0, 1, 0, 0, 0 with no unread
            // source takes the third branch and prints only the failed-geometry bullet.
            if (unresolved + guessed + failed + probable + unreadable + unmatchable == 0 && result.UnreadableSources.Count == 0)
            {
                content.AppendLine("Every opening was attributed to a host and every intersection was confirmed by solid geometry. Nothing has been written to the model.");
            }
            else if (unresolved + guessed + failed + probable + unreadable + unmatchable == 0)
            {
                // Reached only when all six counts are zero but UnreadableSources is not empty.
                // The wording points back to the warning, because a clean result over part of the
                // model is not a clean result.
                content.AppendLine("Everything that could be tested came out confirmed — but see the warning above: part of the model was not read. Nothing has been written to the model.");
            }
            else
            {
                content.AppendLine("Not everything could be established:");
                // Each bullet is written only when its own count is positive. The order is fixed:
                // failed geometry, unproven intersections, unresolved hosts, guessed hosts,
                // unreadable ratings, then services without a material.
                if (failed > 0)       content.AppendLine($"  - {failed} geometry tests failed. These are NOT reported as 'no service'.");
                if (probable > 0)     content.AppendLine($"  - {probable} services are probably in an opening but could not be proven.");
                if (unresolved > 0)   content.AppendLine($"  - {unresolved} openings have no identified host, so no fire rating can be read.");
                if (guessed > 0)      content.AppendLine($"  - {guessed} hosts were guessed from the nearest face and need checking.");
                if (result.HostsWithoutUsableFireRating > 0) content.AppendLine($"  - {result.HostsWithoutUsableFireRating} hosts have no readable fire rating, " +
                                      "so nothing can be assessed against them.");
                if (unmatchable > 0)  content.AppendLine($"  - {unmatchable} services have no established material, which is what a " +
                                      "tested system's scope turns on.");
                content.AppendLine();
                // This line is written once under the list, whatever the mix of bullets above it.
                content.AppendLine("Each of these becomes REVIEW REQUIRED or INSUFFICIENT DATA once compliance checking is available. None of them will pass silently.");
            }

            content.AppendLine();
            // Append rather than AppendLine, so the headline ends without a trailing line break.
            content.Append("Expand below for the full breakdown and for how each figure was arrived at.");

            return content.ToString();
        }

        /// <summary>
        /// The whole of the scan as one plain text — the console's form, kept for
        /// everything that is not showing it in a window.
        ///
        /// A straight arrangement of the <see cref="ReportSection"/>s below, so
        /// the text and the sections can never disagree about what was said or in
        /// what order.
        /// </summary>
        /// <param name="warnings">
        /// Reported while the model was being read — an abandoned temporary view, a
        /// file that could not be read. Shown under their own heading so they are
        /// findable afterwards; passed separately because they are not part of the
        /// analysis itself, unlike the warnings the analysis raised, which
        /// <see cref="ModelScanResult.SummaryLines"/> already carries.
        /// </param>
        public static string BuildDetail(
            ModelScanResult result,
            IReadOnlyList<ProgressWarning>? warnings = null)
        {
            // The same null check as the headline, made before the sections are built.
            if (result == null) throw new System.ArgumentNullException(nameof(result));

            var content = new StringBuilder();

            // The sections come first in the text, in the order BuildSections produced them, so
            // the plain text and the structured report carry the same content in the same order.
            // Warnings pass straight through to the "Reported while scanning" section.
            content.Append(ReportSections.ToText(BuildSections(result, warnings)));

            // When there are no openings, BuildSections has returned at most the "Models searched"
            // section. The detection detail follows straight after, without the settings pointer.
            if (result.OpeningCount == 0)
            {
                content.Append(DetectionReportWriter.BuildDetail(result.Detection));
                return content.ToString();
            }

            // Where the list of categories comes from, and what changing it does.
            content.AppendLine("TO CHANGE WHAT IS SCANNED");
            content.AppendLine("  Edit this file and scan again:");
            // The settings path is taken from the detection result, so the file named is the one
            // the category list was actually read from.
            content.AppendLine("  " + result.Detection.SettingsLocation);
            content.AppendLine();
            // A 68-character rule separates the scan report from the detection writer's detail
            // that follows.
            content.AppendLine(new string('-', 68));
            content.AppendLine();

            content.Append(DetectionReportWriter.BuildDetail(result.Detection));

            return content.ToString();
        }

        /// <summary>
        /// The scan, arranged in sections. Most are held closed: the figures a
        /// working engineer reads first are the <see cref="BuildTiles">tiles</see>
        /// and what each test concluded, and the rest are where somebody comes to
        /// look.
        ///
        /// The severity is decided here, so it is taken identically whichever
        /// framework renders. A section is raised only where something could not
        /// be read or established, and is Neutral everywhere else, because a tool
        /// that warns about everything has convinced its user there are no
        /// warnings.
        /// </summary>
        public static IReadOnlyList<ReportSection> BuildSections(
            ModelScanResult result,
            IReadOnlyList<ProgressWarning>? warnings = null)
        {
            // The argument is checked before any section is built, so no partial list is returned
            // on a null result.
            if (result == null) throw new System.ArgumentNullException(nameof(result));

            var sections = new List<ReportSection>();

            // Unread sources are counted once here. The count raises the first section to Problem
            // and opens it by default.
            int unread = result.UnreadableSources.Count;

            // Part of the model was missed, so none of what follows can be trusted
            // as complete.
            Add(sections, "Models searched",
                c => AppendSources(c, result),
                badge: Count(result.Sources.Count),
                severity: unread > 0 ? ReportSeverity.Problem : ReportSeverity.Neutral,
                startsExpanded: unread > 0);

            // With no openings, only the sources section is returned, so BuildDetail can add the
            // detection detail on its own.
            if (result.OpeningCount == 0)
                return sections;

            // Geometry failures are counted with unproven intersections, because neither proves a
            // service is or is not in the opening. For example, 2 unproven and 1 failed gives the
            // badge "3 unproven", Warning severity, and the section starts expanded.
            int probable = result.UnprovenIntersectionCount + result.GeometryFailureCount;
            Add(sections, "What each test concluded",
                c => AppendOutcomes(c, result),
                badge: probable > 0 ? Count(probable) + " unproven" : null,
                severity: probable > 0 ? ReportSeverity.Warning : ReportSeverity.Neutral,
                startsExpanded: probable > 0);

            // The summary takes the defaults: no badge, Neutral severity, starts collapsed.
            Add(sections, "Summary", c => AppendSummary(c, result));

            // Unresolved and guessed hosts are badged together as "to check". Unlike the outcomes
            // section, this one is raised to Warning but does not start expanded.
            int attribution = result.UnresolvedHostCount + result.GuessedHostCount;
            Add(sections, "How each opening's host was identified",
                c => AppendHosts(c, result),
                badge: attribution > 0 ? Count(attribution) + " to check" : null,
                severity: attribution > 0 ? ReportSeverity.Warning : ReportSeverity.Neutral);

            // Hosts without a usable fire rating badge and raise the fire-ratings section. The
            // section body is counted separately inside AppendFireRatings.
            int unratedHosts = result.HostsWithoutUsableFireRating;
            Add(sections, "Fire ratings",
                c => AppendFireRatings(c, result),
                badge: unratedHosts > 0 ? Count(unratedHosts) + " unreadable" : null,
                severity: unratedHosts > 0 ? ReportSeverity.Warning : ReportSeverity.Neutral);

            // The tally is counted once and shared by the two sections that follow, so the kinds
            // and materials sections report the same total.
            var tally = CountServices(result);

            Add(sections, "Services found, by kind",
                c => AppendServiceKinds(c, tally),
                badge: Count(tally.Total),
                severity: ReportSeverity.Neutral);

            // Badges the services that COULD NOT be matched (their total minus
            // those a rule established); the guessed figure stays inside,
            // because a guessed match is a reading, not a gap.
            int unmatchable = tally.Total - tally.MaterialEstablished;
            // Every service either adds to MaterialEstablished or to an Unclassified entry, so
            // Unclassified being non-empty is the same test as unmatchable being positive. For
            // example, 12 services with 9 established gives "3 unestablished".
            Add(sections, "Materials",
                c => AppendMaterials(c, tally, result),
                badge: tally.Unclassified.Count > 0 ? Count(unmatchable) + " unestablished" : null,
                severity: tally.Unclassified.Count > 0 ? ReportSeverity.Warning : ReportSeverity.Neutral);

            // AppendMethod always writes text, so this section is always present when there are
            // openings.
            Add(sections, "How a service is matched to an opening",
                c => AppendMethod(c, result.Settings));

            // AppendWarnings writes nothing for a null or empty list, so Add drops the section
            // rather than showing an empty heading.
            Add(sections, "Reported while scanning",
                c => AppendWarnings(c, warnings),
                badge: warnings == null || warnings.Count == 0 ? null : Count(warnings.Count),
                severity: warnings == null || warnings.Count == 0 ? ReportSeverity.Neutral : ReportSeverity.Warning);

            // Fixed text, added last, so the statement of limits always closes the section list.
            Add(sections, "What this scan does not do", c => AppendLimits(c));

            return sections;
        }

        /// <summary>
        /// The headline figures as cards, in the order to read them, each with its
        /// own severity — never a roll-up, since one warning's worth of figures
        /// would otherwise set the whole band and a green "4 services found" would
        /// read as a problem.
        /// </summary>
        public static IReadOnlyList<ReportTile> BuildTiles(ModelScanResult result)
        {
            // Checked before any figure is read.
            if (result == null) throw new System.ArgumentNullException(nameof(result));

            // The same sum as the outcomes badge in BuildSections, so the tile and the section
            // report one figure.
            int probable = result.UnprovenIntersectionCount + result.GeometryFailureCount;

            // The same sum as the hosts section badge: unresolved plus guessed.
            int attribution = result.UnresolvedHostCount + result.GuessedHostCount;

            // This figure is read from the result's property, not from the tally that the
            // Materials section counts.
            int unmatchable = result.ServicesWithoutMaterial;

            // Six tiles in a fixed reading order. Each sub-line is null when its count is zero.
            // The first two tiles pass no severity, and the others are raised individually only
            // when their own figure is positive.
            return new List<ReportTile>
            {
                new ReportTile("Openings", Text(result.OpeningCount),
                    result.BlankOpeningCount > 0 ? Count(result.BlankOpeningCount) + " carry no service" : null),

                new ReportTile("Services through them", Text(result.PenetrationCount),
                    result.MultiServiceOpeningCount > 0
                        ? Count(result.MultiServiceOpeningCount) + " openings carry several" : null),

                new ReportTile("Needing review", Text(result.NeedsReviewCount), null,
                    result.NeedsReviewCount > 0 ? ReportSeverity.Warning : ReportSeverity.Neutral),

                new ReportTile("Unproven intersections", Text(probable),
                    probable > 0 ? "may or may not pass through" : null,
                    probable > 0 ? ReportSeverity.Warning : ReportSeverity.Neutral),

                new ReportTile("Hosts to check", Text(attribution),
                    attribution > 0 ? "unresolved or guessed" : null,
                    attribution > 0 ? ReportSeverity.Warning : ReportSeverity.Neutral),

                new ReportTile("Services without a material", Text(unmatchable),
                    unmatchable > 0 ? "cannot be matched at all" : null,
                    unmatchable > 0 ? ReportSeverity.Warning : ReportSeverity.Neutral)
            };
        }

        /// <summary>
        /// Central gate for every section: it runs the body, trims the text, and adds the section
        /// only when something remains.
        /// </summary>
        private static void Add(
            List<ReportSection> sections,
            string title,
            System.Action<StringBuilder> body,
            string? badge = null,
            ReportSeverity severity = ReportSeverity.Neutral,
            bool startsExpanded = false)
        {
            var content = new StringBuilder();
            // The body runs now, into its own builder, so each section's text is independent of
            // the others, even for a section that is then dropped.
            body.Invoke(content);

            // Trimming first means a body that wrote only blank lines still counts as empty below.
            var text = ReportSections.Trim(content.ToString());

            // A section with nothing in it is not shown, rather than shown with
            // an empty panel — several of these only apply to some models, and a
            // heading over nothing is more confusing than no heading.
            if (text.Length == 0) return;

            // The badge, severity and expanded flag are passed through exactly as the caller
            // decided them; Add changes none of them.
            sections.Add(new ReportSection(title, text, badge, severity, startsExpanded));
        }

        /// <summary>
        /// Formats with the invariant culture, so the figures come out the same whatever culture
        /// the machine runs under.
        /// </summary>
        private static string Text(int value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// The same formatting as Text; this one is used for badge and sub-line figures.
        /// </summary>
        private static string Count(int value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Builds the warning block for linked models that could not be read, or an empty string
        /// when there are none.
        /// </summary>
        private static string DescribeUnreadableSources(ModelScanResult result)
        {
            var unread = result.UnreadableSources;
            if (unread.Count == 0)
                return string.Empty;

            var content = new StringBuilder();

            // Singular wording for exactly one unread model; otherwise the count is given.
            content.AppendLine(unread.Count == 1
                ? "WARNING: one linked model could not be read."
                : $"WARNING: {unread.Count} linked models could not be read.");

            // One line per unread source, pairing its display name with the note recorded for it.
            foreach (var status in unread)
                content.AppendLine($"  - {status.Source.DisplayName}: {status.Note}");

            content.AppendLine();
            // This explains that a missing link shows up as empty or unhosted openings, which a
            // reader would otherwise take as a finding.
            content.AppendLine("Anything inside them is missing from this scan. Openings that rely on them will report as empty or unhosted, which is not the same as being empty or unhosted.");
            // The trailing blank line separates the warning from whatever the caller appends next.
            content.AppendLine();

            return content.ToString();
        }

        /// <summary>
        /// Lists every source in the order the result holds them, with its per-source counts or the
        /// reason it was not searched.
        /// </summary>
        private static void AppendSources(StringBuilder content, ModelScanResult result)
        {
            foreach (var status in result.Sources)
            {
                var name = status.Source.DisplayName;

                // Any availability other than Available or Excluded is reported as NOT
                // READ together with its note. A new availability value therefore shows up as
                // unread rather than as searched.
                switch (status.Availability)
                {
                    case ModelSourceAvailability.Available:
                        // Service and host counts per source come from the result's own counting
                        // methods, so they agree with the totals elsewhere.
                        content.AppendLine($"  {name}" +
                            $"   [{result.CountServicesFrom(status.Source)} services, " +
                            $"{result.CountHostsFrom(status.Source)} hosts]");
                        // The revision note is indented under its source and written only when one
                        // was recorded.
                        if (!string.IsNullOrEmpty(status.RevisionNote))
                            content.AppendLine($"      {status.RevisionNote}");
                        break;
                    case ModelSourceAvailability.Excluded:
                        content.AppendLine($"  {name}   [not searched — excluded in the settings]");
                        break;
                    default:
                        // Any availability other than the two named cases lands here, and its note
                        // is printed in place of counts.
                        content.AppendLine($"  {name}   [NOT READ — {status.Note}]");
                        break;
                }
            }

            // Written only when linked models are switched off, because then the sources list
            // alone would not show why everything reads empty.
            if (!result.Settings.IncludeLinkedModels)
            {
                content.AppendLine();
                content.AppendLine("  Linked models are switched OFF in the project settings. On a");
                content.AppendLine("  federated project that leaves the services and the walls unread,");
                content.AppendLine("  and every opening reports as empty and unhosted.");
            }

            // The trailing blank line is removed again by the trim in Add when this is the
            // section's last text.
            content.AppendLine();
        }

        /// <summary>
        /// Prints the headline figures as aligned label and value lines.
        /// </summary>
        private static void AppendSummary(StringBuilder content, ModelScanResult result)
        {
            content.AppendLine($"  Openings                 {result.OpeningCount}");
            content.AppendLine($"  MEP elements collected   {result.ServicesCollected}");

            // Pairing statistics are optional; when Pairing is null, the pairs line is left out
            // rather than shown as zero.
            if (result.Pairing != null)
            {
                content.AppendLine($"  Pairs tested             {result.Pairing.PairsToTest} " +
                    $"({result.Pairing.PairsAvoided} skipped by the spatial index)");
            }

            content.AppendLine($"  Services in openings     {result.PenetrationCount}");
            // The same subtraction as the headline, so both report the same number of occupied
            // openings.
            content.AppendLine($"  Openings with a service  {result.OpeningCount - result.BlankOpeningCount}");
            content.AppendLine($"  Multi-service openings   {result.MultiServiceOpeningCount}");
            content.AppendLine($"  Needing review           {result.NeedsReviewCount}");
            // Elapsed time is shown in seconds to two decimal places.
            content.AppendLine($"  Elapsed                  {result.Elapsed.TotalSeconds:0.00} s");
            content.AppendLine();
        }

        /// <summary>
        /// Describes the matching steps using the thresholds actually configured, so the text
        /// matches the settings the scan ran with.
        /// </summary>
        private static void AppendMethod(StringBuilder content, IntersectionSettings settings)
        {
            content.AppendLine($"  1. Every MEP element in the configured categories is collected and its");
            content.AppendLine($"     bounding box indexed.");
            // The broad-phase margin is formatted through Millimetres, so 50 prints as "50 mm" and
            // 12.5 as "12.5 mm".
            content.AppendLine($"  2. Each opening's box is grown by {Millimetres(settings.BroadPhaseMarginMillimetres)} and the");
            content.AppendLine($"     index is queried. Only the services that come back are tested further.");

            // Steps 3 and 4 depend on solid geometry. When it is off, a warning replaces them,
            // because every result is then a bounding-box overlap.
            if (settings.UseSolidGeometry)
            {
                content.AppendLine($"  3. Each shortlisted pair is intersected as solid geometry. An overlap of");
                // Millimetres appends " mm", and the ³ follows it, so a threshold of 1000 reads
                // "1000 mm³".
                content.AppendLine($"     more than {Millimetres(settings.MinimumIntersectionVolumeCubicMillimetres)}³ counts as a real intersection;");
                content.AppendLine($"     anything smaller is two surfaces touching, not a penetration.");
                content.AppendLine($"  4. The service is then compared against the host's thickness to decide");
                content.AppendLine($"     whether it passes right through (within {Millimetres(settings.ThroughHostToleranceMillimetres)}) or stops inside it.");
            }
            else
            {
                content.AppendLine($"  3. SOLID GEOMETRY CHECKING IS SWITCHED OFF in the project settings.");
                content.AppendLine($"     Every result below is an overlapping bounding box and nothing more.");
                content.AppendLine($"     No result from this scan should be issued.");
            }

            content.AppendLine();
            content.AppendLine("  Categories searched:");
            // Categories are joined with commas in the order the settings list them.
            content.AppendLine("     " + string.Join(", ", settings.ServiceCategories));
            content.AppendLine();
        }

        /// <summary>
        /// Lists the five outcomes in a fixed order from confirmed to ruled out. AppendOutcome
        /// skips any with a zero count.
        /// </summary>
        private static void AppendOutcomes(StringBuilder content, ModelScanResult result)
        {
            AppendOutcome(content, result, IntersectionOutcome.ConfirmedThrough,
                "passes right through the host — confirmed by solid geometry");

            AppendOutcome(content, result, IntersectionOutcome.ConfirmedPartial,
                "intersects the opening but does not pass right through");

            AppendOutcome(content, result, IntersectionOutcome.BoundingBoxOnly,
                "probably passes through, but could not be proven");

            AppendOutcome(content, result, IntersectionOutcome.GeometryFailed,
                "GEOMETRY FAILED — the model does not say either way");

            AppendOutcome(content, result, IntersectionOutcome.NoIntersection,
                "ruled out — near the opening but not in it");

            content.AppendLine();
            // This paragraph is always printed, whether or not any test failed.
            content.AppendLine("  A failed test is never counted as 'no service'. An opening whose tests");
            content.AppendLine("  failed is an opening we know nothing about, which is a different thing");
            content.AppendLine("  from an opening we know is empty.");

            // The containment block is placed inside this section, after the outcomes, and adds
            // nothing when no service has a reading.
            AppendContainment(content, result);

            content.AppendLine();
        }

        /// <summary>
        /// Whether each occupying service lies within its opening. Every count here
        /// is <c>Trilean</c>-keyed, and when no service carries a reading at all
        /// nothing is printed.
        ///
        /// The worst offender is named by its OPENING and how much of it sticks out,
        /// because that is what somebody goes and looks at — a count alone says
        /// services are involved, not where.
        /// </summary>
        private static void AppendContainment(StringBuilder content, ModelScanResult result)
        {
            // Counts occupying services by their within-opening reading, and tracks the single
            // largest protrusion and the opening it belongs to.
            int inside = 0, outside = 0, unknown = 0;
            double worstProtrusion = 0;
            string? worstOpening = null;

            foreach (var configuration in result.Configurations)
            {
                foreach (var penetration in configuration.OccupyingPenetrations)
                {
                    // True counts as inside and False as outside. Any other Trilean value counts
                    // as unknown.
                    switch (penetration.WithinOpening)
                    {
                        case Trilean.True:
                            inside++;
                            break;
                        case Trilean.False:
                            outside++;
                            // The comparison is strict and starts from zero, so a missing or zero
                            // volume never names an opening, and on a tie the first opening found
                            // is kept.
                            if (penetration.OutsideOpeningCubicMillimetres.GetValueOrDefault() > worstProtrusion)
                            {
                                worstProtrusion = penetration.OutsideOpeningCubicMillimetres.GetValueOrDefault();
                                worstOpening = configuration.Opening.OpeningMark;
                            }
                            break;
                        default:
                            unknown++;
                            break;
                    }
                }
            }

            // No readings at all means no heading is written.
            if (inside + outside + unknown == 0)
                return;

            content.AppendLine();
            content.AppendLine("  Is the service actually in the opening?");
            // Counts are right-aligned in a six-character field, matching every other count column
            // in the report.
            content.AppendLine($"  {inside,6}  inside it — the whole service is within the builders work opening");

            if (outside > 0)
            {
                content.AppendLine($"  {outside,6}  NOT inside it — part of the service passes through the");
                content.AppendLine("          construction with no opening around it");
                // The worst opening can still be null when every outside service had no positive
                // volume; the count line is printed but the worst line is not.
                if (worstOpening != null)
                    content.AppendLine($"          worst: {worstOpening}, with {Cubic(worstProtrusion)} outside the opening");
            }

            if (unknown > 0)
                content.AppendLine($"  {unknown,6}  could not be established either way");

            // The threshold comes from the settings, so the reader sees the volume that separated
            // inside from outside.
            content.AppendLine("  Measured as a solid difference; anything over " +
                Cubic(result.Settings.OutsideOpeningVolumeCubicMillimetres) + " counts as outside.");
        }

        /// <summary>
        /// Picks a unit from the size: 1.5e9 mm³ prints as "1.5 m3", 2,500,000 as "2500 cm3", and
        /// 640 as "640 mm3".
        /// </summary>
        private static string Cubic(double cubicMillimetres)
        {
            if (cubicMillimetres >= 1e9)
                return (cubicMillimetres / 1e9).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " m3";
            if (cubicMillimetres >= 1e3)
                return (cubicMillimetres / 1e3).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " cm3";
            return cubicMillimetres.ToString("0", System.Globalization.CultureInfo.InvariantCulture) + " mm3";
        }

        private static void AppendOutcome(
            StringBuilder content,
            ModelScanResult result,
            IntersectionOutcome outcome,
            string description)
        {
            // The count comes from the result, so this section and the tiles draw on the same
            // figures.
            var count = result.CountByOutcome(outcome);
            // A zero count writes nothing, so only outcomes that occurred appear.
            if (count > 0)
                content.AppendLine($"  {count,6}  {description}");
        }

        /// <summary>
        /// Lists host-resolution methods from definitive to guessed, then the unresolved count,
        /// which is not one of the methods.
        /// </summary>
        private static void AppendHosts(StringBuilder content, ModelScanResult result)
        {
            AppendHostMethod(content, result, HostResolutionMethod.RevitHost,
                "Revit reports the element as the family's host — definitive");

            AppendHostMethod(content, result, HostResolutionMethod.GeometricContainment,
                "the opening sits inside a wall or floor — reliable");

            AppendHostMethod(content, result, HostResolutionMethod.PassesThrough,
                "the opening passes right through the slab — exact");

            AppendHostMethod(content, result, HostResolutionMethod.NearestFace,
                "nearest face within tolerance — A GUESS, check these");

            // Unresolved hosts come from a separate result property and are written only when
            // there are some.
            if (result.UnresolvedHostCount > 0)
                content.AppendLine($"  {result.UnresolvedHostCount,6}  no host found — fire rating cannot be read for these");

            // The closing paragraph is always written, so this section is never empty and always
            // appears.
            content.AppendLine();
            content.AppendLine("  The host decides the fire rating an opening is assessed against, so an");
            content.AppendLine("  opening attributed to the wrong wall inherits the wrong rating. That is");
            content.AppendLine("  why the method is recorded rather than just the answer.");
            content.AppendLine();
        }

        private static void AppendHostMethod(
            StringBuilder content,
            ModelScanResult result,
            HostResolutionMethod method,
            string description)
        {
            // Counted by the result per method. As with outcomes, a zero count prints nothing.
            var count = result.CountByHostMethod(method);
            if (count > 0)
                content.AppendLine($"  {count,6}  {description}");
        }

        /// <summary>
        /// Puts each hosted configuration into exactly one bucket, tested in this order: no rating
        /// parameter, stated as not rated, unreadable value, or read successfully.
        /// </summary>
        private static void AppendFireRatings(StringBuilder content, ModelScanResult result)
        {
            // Readable ratings are further counted by confidence, and by whether they state
            // criteria.
            int hosted = 0;
            int readable = 0;
            int parseFailed = 0;
            int parameterEmpty = 0;
            int noParameter = 0;
            int unratedHosts = 0;
            int durationUnqualified = 0;

            var byConfidence = new Dictionary<ParseConfidence, int>();
            // Unreadable raw values are grouped case-insensitively, so differently cased spellings
            // of one value are counted together.
            var unparseable = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);

            foreach (var configuration in result.Configurations)
            {
                var host = configuration.Host;
                // Configurations without a host are skipped and add to no bucket.
                if (host == null) continue;

                hosted++;

                if (host.FireRating == null)
                {
                    noParameter++;
                    continue;
                }

                var rating = host.FireRating;
                if (rating.StatesNoRating)
                {
                    unratedHosts++;
                    continue;
                }

                if (!rating.IsUsable)
                {
                    parseFailed++;
                    // Blank or whitespace-only raw values share the key "(blank)"; others are
                    // trimmed first so stray spaces do not split a group.
                    var key = string.IsNullOrWhiteSpace(rating.RawValue)
                        ? "(blank)" : rating.RawValue.Trim();
                    unparseable[key] = unparseable.TryGetValue(key, out var nn) ? nn + 1 : 1;
                    continue;
                }

                readable++;
                // Confidence is tallied only for usable ratings.
                byConfidence[rating.Confidence] = byConfidence.TryGetValue(rating.Confidence, out var n) ? n + 1 : 1;

                // A usable rating that states a duration without criteria is also counted here; it
                // stays in the readable count too.
                if (!rating.HasStatedCriteria)
                    durationUnqualified++;
            }

            // With no hosted configuration, only the explanation is written and the parameter list
            // is skipped.
            if (hosted == 0)
            {
                content.AppendLine("  (no opening has an identified host, so no rating could be read)");
                content.AppendLine();
                return;
            }

            // The readable count is always printed, even when zero, so the other lines have
            // something to be read against.
            content.AppendLine($"  {readable,6}  read successfully");

            if (unratedHosts > 0)
                content.AppendLine($"  {unratedHosts,6}  hosts the model states are not fire rated");

            if (parseFailed > 0)
                content.AppendLine($"  {parseFailed,6}  parameters held something that could not be read");

            if (noParameter > 0)
                content.AppendLine($"  {noParameter,6}  hosts have none of the mapped parameters at all");

            if (byConfidence.Count > 0)
            {
                content.AppendLine();
                content.AppendLine("  How well the successful readings are understood:");
                // Confidence groups are ordered by the enum's underlying value, highest first.
                foreach (var entry in byConfidence.OrderByDescending(p => p.Key))
                    content.AppendLine($"  {entry.Value,6}  {DescribeConfidence(entry.Key)}");
            }

            if (durationUnqualified > 0)
            {
                content.AppendLine();
                content.AppendLine($"  {durationUnqualified,6}  state a duration but not the criteria — for example '120'");
                content.AppendLine("          rather than 'EI 120'. A duration alone does not say whether");
                content.AppendLine("          insulation was achieved, so it cannot be matched against a");
                content.AppendLine("          system documented as EI without somebody confirming it.");
            }

            if (unparseable.Count > 0)
            {
                content.AppendLine();
                content.AppendLine("  Values that could not be read:");
                // Only the 12 most frequent unreadable values are listed: 15 distinct values
                // prints 12 and "... and 3 more distinct values."
                foreach (var entry in unparseable.OrderByDescending(p => p.Value).Take(12))
                    content.AppendLine($"  {entry.Value,6}  '{entry.Key}'");

                if (unparseable.Count > 12)
                    content.AppendLine($"          ... and {unparseable.Count - 12} more distinct values.");
            }

            content.AppendLine();
            content.AppendLine("  Parameters searched, in order:");
            // The parameters are printed in the order they are searched, from the mappings the
            // scan used.
            content.AppendLine("     " + string.Join(", ", result.Mappings.FireRatingParameters));
            // States which of instance or type wins when both carry a value.
            content.AppendLine(result.Mappings.PreferInstanceParameters
                ? "  An instance parameter is used in preference to the type's."
                : "  A type parameter is used in preference to the instance's.");

            // The advice is written only when a host had no parameter or an unreadable value, the
            // two cases a settings change can address.
            if (noParameter > 0 || parseFailed > 0)
            {
                content.AppendLine();
                content.AppendLine("  A host with no readable rating cannot be assessed at all. It will");
                content.AppendLine("  return INSUFFICIENT DATA rather than a result, which is the honest");
                content.AppendLine("  answer — but the usual cause is a parameter this product was not");
                content.AppendLine("  told to look in, which is a five-minute fix in the settings file.");
            }

            content.AppendLine();
        }

        /// <summary>
        /// Turns a confidence level into the wording used in the fire-ratings list. Any value other
        /// than the four named falls to "not established".
        /// </summary>
        private static string DescribeConfidence(ParseConfidence confidence)
        {
            switch (confidence)
            {
                case ParseConfidence.Exact: return "a full classification, read exactly — for example 'EI 120'";
                case ParseConfidence.High: return "a classification needing minor interpretation";
                case ParseConfidence.Medium: return "a duration with no criteria stated — for example '120' or '2 hr'";
                case ParseConfidence.Low: return "a duration read out of prose — confirm these";
                default: return "not established";
            }
        }

        /// <summary>
        /// Walks every occupying penetration once. Each adds to Total and to its type, then to
        /// exactly one of MaterialEstablished or Unclassified.
        /// </summary>
        private static ServiceTally CountServices(ModelScanResult result)
        {
            var tally = new ServiceTally();

            foreach (var configuration in result.Configurations)
            foreach (var penetration in configuration.OccupyingPenetrations)
            {
                var classification = penetration.Service.Classification;

                tally.Total++;

                // Each service counts once under its classified type, whether or not a material
                // was established.
                tally.ByType[classification.Type] = tally.ByType.TryGetValue(classification.Type, out var n) ? n + 1 : 1;

                if (classification.IsMaterialEstablished)
                {
                    tally.MaterialEstablished++;

                    // Grouped by the classification's Detail where present, otherwise by the
                    // material enum's name.
                    var key = classification.Detail ?? classification.Material.ToString();
                    tally.ByMaterial[key] = tally.ByMaterial.TryGetValue(key, out var m) ? m + 1 : 1;

                    // A low-confidence material still counts as established, and is also counted
                    // as guessed so the Materials section can call it out.
                    if (classification.MaterialConfidence == ParseConfidence.Low)
                        tally.MaterialGuessed++;
                }
                else
                {
                    // No material could be established — grouped by the service's
                    // own type name, so the full set of rules the model still needs
                    // can be written from this list. Without the material being
                    // established these services cannot be matched to a tested
                    // system at all.
                    var key = string.IsNullOrWhiteSpace(penetration.Service.TypeName)
                        ? "(no type name)" : penetration.Service.TypeName;
                    // The count of distinct type names here is what AppendMaterials caps at 15.
                    tally.Unclassified[key] = tally.Unclassified.TryGetValue(key, out var u) ? u + 1 : 1;
                }
            }

            return tally;
        }

        private static void AppendServiceKinds(StringBuilder content, ServiceTally tally)
        {
            // An empty ByType means the tally found no services at all, so a single explanatory
            // line is written instead.
            if (tally.ByType.Count == 0)
            {
                content.AppendLine("  (no service was found in any opening)");
                content.AppendLine();
                return;
            }

            // Kinds are listed most frequent first.
            foreach (var entry in tally.ByType.OrderByDescending(p => p.Value))
                content.AppendLine($"  {entry.Value,6}  {entry.Key}");

            content.AppendLine();
        }

        private static void AppendMaterials(StringBuilder content, ServiceTally tally, ModelScanResult result)
        {
            // With no services, nothing is written, not even the rule count, so Add drops the
            // Materials section entirely.
            if (tally.ByType.Count == 0)
                return;

            // For example, "9 of 12 services have a material", where the 3 missing are the ones
            // listed by type name below.
            content.AppendLine($"  {tally.MaterialEstablished,6} of {tally.Total} services have a material the rules could establish");

            if (tally.ByMaterial.Count > 0)
            {
                content.AppendLine();
                foreach (var entry in tally.ByMaterial.OrderByDescending(p => p.Value))
                    content.AppendLine($"  {entry.Value,6}  {entry.Key}");
            }

            if (tally.MaterialGuessed > 0)
            {
                content.AppendLine();
                // The guessed count is a subset of the established count above, not an additional
                // group.
                content.AppendLine($"  {tally.MaterialGuessed,6}  of those are low-confidence readings — a rule matched, but");
                content.AppendLine("          weakly. These will not be matched automatically.");
            }

            if (tally.Unclassified.Count > 0)
            {
                content.AppendLine();
                content.AppendLine("  Services whose material no rule recognised, by type name:");
                // The 15 most common unrecognised type names are listed; the rest are summarised
                // as a count of distinct names.
                foreach (var entry in tally.Unclassified.OrderByDescending(p => p.Value).Take(15))
                    content.AppendLine($"  {entry.Value,6}  '{entry.Key}'");

                if (tally.Unclassified.Count > 15)
                    content.AppendLine($"          ... and {tally.Unclassified.Count - 15} more distinct names.");

                content.AppendLine();
                content.AppendLine("  These are the rules the project still has to write. A material is");
                content.AppendLine("  what a tested system's scope turns on — a plastic pipe intumesces");
                content.AppendLine("  and a copper one conducts — so a service without one cannot be");
                content.AppendLine("  matched at all. That is a gap in the model or in the rules, not a");
                content.AppendLine("  compliance finding about the building.");
            }

            content.AppendLine();
            // The rule count and the category setting come from the classification settings the
            // scan used.
            content.AppendLine($"  {result.Classification.Rules.Count} classification rules are configured.");
            content.AppendLine(result.Classification.AllowCategoryToEstablishType
                ? "  The Revit category may establish the service type, but never the material."
                : "  The Revit category is not used at all; only the rules are.");
            content.AppendLine();
        }

        private static void AppendWarnings(StringBuilder content, IReadOnlyList<ProgressWarning>? warnings)
        {
            if (warnings == null || warnings.Count == 0)
                return;

            // Each warning is written through its own text form, one per line, in the order given.
            foreach (var warning in warnings)
                content.AppendLine($"  - {warning}");

            content.AppendLine();
        }

        /// <summary>
        /// Fixed text with no conditions, so this section is always present when there are
        /// openings.
        /// </summary>
        private static void AppendLimits(StringBuilder content)
        {
            content.AppendLine("  It records which services pass through which openings, through what");
            content.AppendLine("  construction, to what fire rating that construction is stated to");
            content.AppendLine("  perform, and what the services are made of where the rules can tell.");
            content.AppendLine("  It does not assess anything against a tested system.");
            content.AppendLine();
            content.AppendLine("  Nothing here is a compliance result. A fire rating shown above is what");
            content.AppendLine("  the model states, not a verified property of the building, and nothing");
            content.AppendLine("  has been written to the model.");
            content.AppendLine();
        }

        /// <summary>
        /// One optional decimal with invariant formatting: 12.5 gives "12.5 mm" and 50 gives "50
        /// mm".
        /// </summary>
        private static string Millimetres(double value) =>
            value.ToString("0.#", CultureInfo.InvariantCulture) + " mm";

        /// <summary>
        /// The singular form is used only for exactly 1, so 0 reads "0 services".
        /// </summary>
        private static string Plural(int count, string singular, string plural) =>
            count.ToString(CultureInfo.InvariantCulture) + " " + (count == 1 ? singular : plural);

        /// <summary>
        /// A working tally filled by CountServices and read by AppendServiceKinds and
        /// AppendMaterials.
        /// </summary>
        private sealed class ServiceTally
        {
            /// <summary>
            /// Every occupying penetration, so it equals MaterialEstablished plus the sum of the
            /// Unclassified counts.
            /// </summary>
            public int Total { get; set; }

            /// <summary>Services given a material by a configured rule.</summary>
            public int MaterialEstablished { get; set; }

            /// <summary>Of those, how many rest on an uncertain reading.</summary>
            public int MaterialGuessed { get; set; }

            /// <summary>
            /// Counts per service type, covering every service in Total.
            /// </summary>
            public Dictionary<ServiceType, int> ByType { get; } = new Dictionary<ServiceType, int>();

            /// <summary>
            /// Keyed by material detail or name, case-insensitively, so differently cased spellings
            /// share one line.
            /// </summary>
            public Dictionary<string, int> ByMaterial { get; } = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Services no rule gave a material — keyed by the Revit type name so
            /// the list of rules still to be written can be read from it.
            /// </summary>
            public Dictionary<string, int> Unclassified { get; } = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
        }
    }
}
