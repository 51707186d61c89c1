using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// The whole model-contents stage: find the openings, find the pipes, hangers, ducts and
    /// cables, measure where they actually cross, then decide what is documented about each pair.
    /// </summary>
    public sealed class ModelScanService
    {
        private readonly BwicDetectionService _detection;
        private readonly IModelSourceProvider _sources;
        private readonly IMepCandidateProvider _services;
        private readonly IHostResolver _hosts;
        private readonly IIntersectionTester _intersections;
        private readonly IProximityMeasurer? _proximity;
        private readonly IUnsearchedElementProvider? _unsearched;
        private readonly IProjectSettingsStore _settings;
        private readonly IAppLogger _logger;

        public ModelScanService(
            BwicDetectionService detection,
            IModelSourceProvider sources,
            IMepCandidateProvider services,
            IHostResolver hosts,
            IIntersectionTester intersections,
            IProjectSettingsStore settings,
            IAppLogger logger,
            IProximityMeasurer? proximity = null,
            IUnsearchedElementProvider? unsearched = null)
        {
            _detection = detection ?? throw new ArgumentNullException(nameof(detection));
            _sources = sources ?? throw new ArgumentNullException(nameof(sources));
            _services = services ?? throw new ArgumentNullException(nameof(services));
            _hosts = hosts ?? throw new ArgumentNullException(nameof(hosts));
            _intersections = intersections ?? throw new ArgumentNullException(nameof(intersections));
            _proximity = proximity;
            _unsearched = unsearched;
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _logger = logger?.ForScope(nameof(ModelScanService)) ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Runs the stages in a fixed order and returns one result. Throws if the project key is
        /// blank or any of the three settings fails validation, before the model is touched at all.
        /// A null progress reporter is replaced by the null instance, and a null scope is loaded
        /// from the project's settings.
        /// </summary>
        public async Task<ModelScanResult> ScanAsync(
            string projectKey,
            IProgressReporter progress,
            ScanScopeSettings? scope = null,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(projectKey))
            {
                throw new ArgumentException("A project key is required.", nameof(projectKey));
            }

            progress ??= NullProgressReporter.Instance;
            scope ??= _settings.LoadScanScope(projectKey);

            var stopwatch = Stopwatch.StartNew();

            // All four read the same settings, so they are read once and travel with the result.
            var intersection = _settings.LoadIntersectionSettings(projectKey);
            // A setting that fails validation stops the scan outright, with every problem listed
            // at once, so each one can be fixed in a single pass instead of one rerun at a time.
            var problems = intersection.Validate();
            if (problems.Count > 0)
            {
                throw new InvalidOperationException(
                    "The intersection settings are not usable:" + Environment.NewLine + string.Join(Environment.NewLine, problems));
            }

            var mappings = _settings.LoadParameterMappings(projectKey);
            var mappingProblems = mappings.Validate();
            if (mappingProblems.Count > 0)
            {
                throw new InvalidOperationException(
                    "The parameter mappings are not usable:" + Environment.NewLine + string.Join(Environment.NewLine, mappingProblems));
            }

            var classification = _settings.LoadServiceClassification(projectKey);
            var classificationProblems = classification.Validate();
            if (classificationProblems.Count > 0)
            {
                throw new InvalidOperationException(
                    "The service classification rules are not usable:" + Environment.NewLine + string.Join(Environment.NewLine, classificationProblems));
            }

            // Named BEFORE the async call, because the reporter's name is read when the call is made.
            // After that, the previous stage's "Done after ..." would describe work that has not run.
            progress.BeginStage("Resolving linked models");
            // Links are resolved before detection, so a source that could not be read is known
            // even when no opening is found.
            var sources = await _sources.ResolveAsync(intersection, scope, progress, cancellationToken).ConfigureAwait(false);
            progress.EndStage(stopwatch.Elapsed);

            // The decision is taken and written down before the paths that can abandon it.
            ReportUnreadableSources(sources, progress);

            var detection = await _detection.DetectAsync(projectKey, progress, scope, cancellationToken).ConfigureAwait(false);
            // With no openings there is nothing to pair against. Services and hosts are never
            // collected, and the result still carries the sources and the settings.
            if (detection.OpeningCount == 0)
            {
                _logger.Info("No openings detected, so there is nothing to test services against.");
                return ModelScanResult.WithoutOpenings(detection, intersection, mappings, classification, sources, stopwatch.Elapsed);
            }

            // Only now is it worth walking the model's elements and building wall geometry for them.
            progress.BeginStage("Collecting MEP elements");
            var services = await _services.CollectAsync(intersection, progress, cancellationToken).ConfigureAwait(false);
            progress.EndStage(stopwatch.Elapsed);

            progress.BeginStage("Resolving host constructions", detection.OpeningCount);
            var hosts = await _hosts.ResolveAsync(detection.Openings, intersection, mappings, progress, cancellationToken).ConfigureAwait(false);
            progress.EndStage(stopwatch.Elapsed);

            // The resolver's output is indexed by the opening's position below (hosts[h],
            // hosts[o]), so a count that does not match would quietly shift every host onto the
            // wrong opening.
            if (hosts.Count != detection.Openings.Count)
            {
                throw new InvalidOperationException(
                    $"The host resolver returned {hosts.Count} results for {detection.Openings.Count} openings. " +
                    "A mismatch would attribute openings to the wrong hosts.");
            }

            // Most pairs cannot be candidates at all - measuring them anyway costs minutes.
            var pairing = new PenetrationPairing(intersection);
            PairingResult paired = pairing.Pair(detection.Openings, services);
            _logger.Info(
                $"Broad phase: {paired.PairsToTest} pairs to test from " +
                $"{detection.OpeningCount} openings x {paired.ServicesIndexed} services " +
                $"({paired.PairsAvoided} avoided, grid {paired.CellSizeMillimetres:0} mm).");

            // One batch, so the add-in makes one pass over the task buffer instead of one per opening.
            var requests = new List<IntersectionRequest>(paired.PairsToTest);
            // Requests are appended in shortlist order and then candidate order. The split further
            // down relies on the tester returning its results in that same order.
            for (int h = 0; h < paired.Shortlists.Count; h++)
            {
                OpeningShortlist shortlist = paired.Shortlists[h];
                foreach (MepCandidate candidate in shortlist.Candidates)
                {
                    // Each request carries the opening's primary host, so the tester measures
                    // against that host's geometry. Any other hosts crossed only reach the
                    // assembler.
                    requests.Add(new IntersectionRequest(shortlist.Opening, candidate, hosts[h].Primary));
                }
            }

            progress.BeginStage("Testing intersections", requests.Count);
            var intersections = await _intersections.TestAsync(requests, intersection, progress, cancellationToken).ConfigureAwait(false);
            progress.EndStage(stopwatch.Elapsed);

            // The results are matched to requests by position alone. A short or long list would
            // hand one service's outcome to another.
            if (intersections.Count != requests.Count)
            {
                throw new InvalidOperationException(
                    $"The intersection tester returned {intersections.Count} results for {requests.Count} requests. " +
                    "A mismatch would attribute intersections to the wrong elements.");
            }

            var assembler = new PenetrationAssembler(intersection, classification);
            var configurations = new List<OpeningConfiguration>(paired.Shortlists.Count);

            // The cursor walks the flat result list. For example, shortlists holding 3, 0 and 2
            // candidates take results 0-2, none, then 3-4. An opening with no candidates still
            // produces a configuration, and its results array is empty.
            int cursor = 0;
            for (int o = 0; o < paired.Shortlists.Count; o++)
            {
                // This is checked once per opening, because assembling hundreds of openings can
                // take long enough for a cancellation to matter.
                cancellationToken.ThrowIfCancellationRequested();

                OpeningShortlist shortlist = paired.Shortlists[o];
                int count = shortlist.Candidates.Count;

                // Split the batch back into one opening's worth, in candidate order.
                var theseResults = new IntersectionResult[count];
                for (int k = 0; k < count; k++)
                {
                    theseResults[k] = intersections[cursor + k];
                }

                cursor += count;
                configurations.Add(assembler.Assemble(
                    shortlist.Opening, hosts[o].Primary, shortlist.Candidates, theseResults,
                    shortlist.WasSearchable, hosts[o].AlsoCrossed));
            }

            // The gap between openings in the same host. Measured after the intersections exist, because
            // each opening is sized by its own barriers and only these opening-to-opening gaps belong to
            // more than one - measuring them first would split a barrier's own clearance in two.
            IReadOnlyDictionary<string, ProximityFigure> separations = OpeningSeparationCalculator.Measure(configurations);
            if (separations.Count > 0)
            {
                for (int s = 0; s < configurations.Count; s++)
                {
                    // The separation is looked up by the opening's key. An opening with no entry,
                    // or with a null figure, keeps whatever separation it already had.
                    if (separations.TryGetValue(OpeningSeparationCalculator.Key(configurations[s].Opening.Ref), out ProximityFigure figure) && figure is not null)
                    {
                        configurations[s] = configurations[s].WithOpeningSeparation(
                            figure,
                            ValueProvenance.FromGeometry("openingSeparation",
                                string.IsNullOrWhiteSpace(figure.Note)
                                    ? "measured between the bounding boxes of openings sharing a host"
                                    : figure.Note));
                    }
                }
            }

            // Proximity is optional. Without a measurer the configurations keep their existing
            // proximity, and nothing is marked as absent.
            if (_proximity is not null)
            {
                progress.BeginStage("Measuring the surroundings", configurations.Count);
                IReadOnlyList<ProximityMeasurement> measured = await _proximity.MeasureAsync(configurations, intersection, progress, cancellationToken).ConfigureAwait(false);
                progress.EndStage(stopwatch.Elapsed);

                // Applied only when every opening has its answer - matching by position is only safe
                // when the counts agree.
                if (measured.Count == configurations.Count)
                {
                    for (int i = 0; i < configurations.Count; i++)
                    {
                        configurations[i] = configurations[i].WithProximity(ToProximity(measured[i]));
                    }
                }
                else
                {
                    _logger.Warn(
                        $"The proximity measurer returned {measured.Count} results for " +
                        $"{configurations.Count} openings. None was applied.");
                }
            }

            // This has to run after proximity is applied. It replaces configurations with noted
            // copies, and any step that ran later would overwrite or miss those notes.
            await ExplainBlankOpenings(configurations, intersection, progress, cancellationToken).ConfigureAwait(false);

            // The clock is stopped before the result is built, so the logging and reports that
            // follow are not counted in Elapsed.
            stopwatch.Stop();

            var result = ModelScanResult.Create(detection, configurations, paired, intersection, mappings, classification, sources, services.Count, stopwatch.Elapsed);

            _logger.Info(
                $"Scan finished: {result.OpeningCount} openings, {result.PenetrationCount} penetrations, " +
                $"{result.BlankOpeningCount} blank, {result.UnresolvedHostCount} without a host, " +
                $"{result.GeometryFailureCount} geometry failures, in {result.Elapsed.TotalSeconds:0.0} s.");

            // A fact, not a problem - recorded at Info so the report can say it without the reader
            // having to open the warnings.
            if (result.InterruptedInsulationCount > 0)
            {
                _logger.Info(
                    $"{result.InterruptedInsulationCount} opening(s) carry a service whose insulation is larger than the hole, so the insulation cannot be passing through and the seal is formed against the bare service. " +
                    "That is a different arrangement from a continuously insulated one and needs a tested system documented for it.");
            }

            // The failure this exists for is specific and witnessed, and it is total rather than partial:
            // one opening scans like any other, the questions need no service, so every opening reports
            // blank with nothing wrong to show for it.
            ReportEmptyScan(result, sources);

            // A rule in this project's own table decided some services, and none of those was in the
            // scan settings this version ships. Recording it is what lets a reader connect a single
            // odd answer back to a rule somebody should still be able to see.
            ReportProjectMaterialRules(configurations);

            // Said once here, after every trace that is going to exist for the scan is in the log -
            // naming a family is a user step that happens after the scan, so a warning written at the
            // moment the flag appears would be the log saying to do something it then contradicts.
            ReportUnconfirmedServices(configurations);

            return result;
        }

        /// <summary>
        /// Records that some services were counted even though the geometry did not confirm them.
        ///
        /// Total rather than per answer: what happens is the same in every one of them - the opening is
        /// counted as holding the service and the question whose maximum would fail is not answered -
        /// so repeating it once per opening would say it once per opening to no effect.
        /// </summary>
        private void ReportUnconfirmedServices(IReadOnlyList<OpeningConfiguration> configurations)
        {
            var examples = new List<string>();
            foreach (OpeningConfiguration configuration in configurations)
            {
                foreach (string line in ServiceNaming.Unconfirmed(configuration.OccupyingPenetrations))
                {
                    examples.Add(configuration.Opening.OpeningMark + ": " + line);
                }
            }

            if (examples.Count == 0)
            {
                return;
            }

            _logger.Info(
                $"{examples.Count} service(s) occupy an opening without the geometry having confirmed it. " +
                "They are counted as being there - dropping one would empty an opening on missing data - but a documented maximum is never failed on the difference, " +
                "so the openings below report their service count as not established: " + string.Join("; ", examples));
        }

        /// <summary>
        /// Says what is actually in the opening that reports blank, when something is.
        ///
        /// Blank means nothing overlaps the opening. The thing nothing is recorded about is the opening
        /// that overlaps something - so this widens the search to the elements the scan deliberately
        /// skips and asks what each of those overlaps. If the answer comes back empty the opening is
        /// blank and the log says so; if it does not, the warning names the categories of what is in
        /// it, because the remedy is different from "find a service in the wrong place".
        ///
        /// A failure here costs only the explanation - it is logged and the scan goes on.
        /// </summary>
        private async Task ExplainBlankOpenings(
            List<OpeningConfiguration> configurations,
            IntersectionSettings settings,
            IProgressReporter progress,
            CancellationToken cancellationToken)
        {
            // With no provider there is nothing to widen the search to, so blank openings stay
            // unexplained without any warning.
            if (_unsearched is null)
            {
                return;
            }

            var blank = new List<BwicOpening>();
            foreach (OpeningConfiguration configuration in configurations)
            {
                if (configuration.IsBlank)
                {
                    blank.Add(configuration.Opening);
                }
            }

            if (blank.Count == 0)
            {
                return;
            }

            IReadOnlyList<NoticedElement> noticed;
            try
            {
                noticed = await _unsearched.NoticeAsync(settings, progress, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _logger.Warn("The categories outside the search could not be read, so blank openings cannot say what is in them: " + exception.Message);
                return;
            }

            IReadOnlyDictionary<string, string> findings = BlankOpeningProbe.Explain(
                blank, noticed, settings.BroadPhaseMarginMillimetres, settings.ServiceCategories?.Count ?? 0);

            if (findings.Count == 0)
            {
                _logger.Info(
                    $"{blank.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)} blank opening(s) were checked against the " +
                    $"{noticed.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)} element(s) in categories the scan does not search, and nothing overlaps any of them. They are blank.");
                return;
            }

            // Written onto the reports, not only into this log - a blank ticket says what the openings
            // contain instead of being the whole of what the reader is shown.
            for (int i = 0; i < configurations.Count; i++)
            {
                // Findings are keyed by the opening's UniqueId. Openings with no finding are left
                // untouched.
                if (findings.TryGetValue(configurations[i].Opening.Ref.UniqueId, out string? note))
                {
                    configurations[i] = configurations[i].WithUnsearchedNote(note);
                }
            }

            _logger.Warn(
                $"{findings.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)} opening(s) reported as blank have something in them that this scan does not search: " +
                Categories(noticed) + ". Tick the category under Scan Model and scan again, or leave it if those elements are not penetrations.");
        }

        /// <summary>
        /// Lists each category with its count, in the order the category was first seen. For
        /// example, three elements read A, B, A gives "A (2), B (1)". An empty list gives
        /// "nothing".
        /// </summary>
        private static string Categories(IReadOnlyList<NoticedElement> noticed)
        {
            var counts = new Dictionary<string, int>(StringComparer.Ordinal);
            var order = new List<string>();
            foreach (NoticedElement element in noticed)
            {
                string name = element.CategoryName;
                if (!counts.ContainsKey(name))
                {
                    order.Add(name);
                    counts[name] = 0;
                }

                counts[name] += 1;
            }

            var parts = new List<string>(order.Count);
            foreach (string name in order)
            {
                parts.Add(name + " (" + counts[name].ToString(System.Globalization.CultureInfo.InvariantCulture) + ")");
            }

            return parts.Count == 0 ? "nothing" : string.Join(", ", parts);
        }

        /// <summary>
        /// Names the situation in which every opening blank is a scan fact rather than a model fact.
        ///
        /// BWIC exists to find a service in an opening, so an opening the scan saw and found nothing in is
        /// the ordinary answer and says nothing here. What this catches is the other one: openings were
        /// found and not one service was found anywhere, which is what an empty broad phase, a host that
        /// scanned as nothing, or a scan pointed at the wrong models all look like. Left as it is the
        /// reports are still well formed - every opening just silently satisfies both maximums.
        /// </summary>
        private void ReportEmptyScan(ModelScanResult result, IReadOnlyList<ModelSourceStatus> sources)
        {
            // This only fires when there are openings and a total of zero services. A single
            // service anywhere means the blanks are taken as real.
            if (result.OpeningCount == 0 || result.PenetrationCount > 0)
            {
                return;
            }

            var searched = new List<string>();
            var unread = new List<string>();
            // Null sources, and null entries in the list, are tolerated here because the method
            // only writes a warning and must not fail the scan.
            foreach (ModelSourceStatus source in sources ?? Array.Empty<ModelSourceStatus>())
            {
                if (source is null)
                {
                    continue;
                }

                string name = source.Source?.DisplayName ?? "(unnamed)";
                // Any availability other than Available is listed as not searched, together with
                // the state it was in.
                if (source.Availability == ModelSourceAvailability.Available)
                {
                    searched.Add(name);
                }
                else
                {
                    unread.Add(name + " (" + source.Availability.ToString() + ")");
                }
            }

            _logger.Warn(
                $"{result.OpeningCount.ToString(System.Globalization.CultureInfo.InvariantCulture)} opening(s) were found and NOT ONE service anywhere in the model, so every one of them is blank. " +
                "That is almost never a fact about the openings - it is a scan that looked in the wrong place. " +
                "Searched: " + (searched.Count == 0 ? "nothing" : string.Join(", ", searched)) + ". " +
                "Not searched: " + (unread.Count == 0 ? "nothing" : string.Join(", ", unread)) + ". " +
                "Check the models ticked in Scan Model, the active view, and its section box before looking at why a family is not recognised.");
        }

        /// <summary>
        /// Says how many services were decided by a rule in this project's own material table, and which
        /// ones.
        ///
        /// Named because a rule that is not in the settings this version ships is otherwise invisible:
        /// answers differ between projects for reasons nobody wrote down, and "why did this one come
        /// out as plastic" has the worst possible answer.
        /// </summary>
        private void ReportProjectMaterialRules(IReadOnlyList<OpeningConfiguration> configurations)
        {
            // A service passes through several openings, so every opening's list repeats it.
            var counts = new SortedDictionary<string, int>(StringComparer.Ordinal);
            foreach (OpeningConfiguration configuration in configurations)
            {
                foreach (Penetration penetration in configuration.Penetrations)
                {
                    string? ruleId = penetration.Service?.Classification?.MaterialRuleId;
                    // Rules with a blank id, and rules that ship with the settings, are left out,
                    // so only the project's own rules are counted. SortedDictionary keeps the
                    // logged order stable from one run to the next.
                    if (string.IsNullOrWhiteSpace(ruleId) || MaterialSurvey.IsBuiltIn(ruleId))
                    {
                        continue;
                    }

                    // A missing key leaves the count at zero, so the first sighting stores 1.
                    counts.TryGetValue(ruleId, out int soFar);
                    counts[ruleId] = soFar + 1;
                }
            }

            if (counts.Count == 0)
            {
                return;
            }

            var parts = new List<string>(counts.Count);
            foreach (KeyValuePair<string, int> entry in counts)
            {
                parts.Add(entry.Key + " (" + entry.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")");
            }

            _logger.Info(
                "This project's own material rules decided the material of " + Total(counts).ToString(System.Globalization.CultureInfo.InvariantCulture) + " service(s): " +
                string.Join(", ", parts) +
                ". These come from Map Materials or from service-classification.json, they are read before the built-in keywords, and they win - so a service whose material reads wrong is answered here first.");
        }

        private static int Total(SortedDictionary<string, int> counts)
        {
            int total = 0;
            foreach (int count in counts.Values)
            {
                total += count;
            }

            return total;
        }

        /// <summary>
        /// The flat measurement, written into the shape the calculators read.
        ///
        /// Absent requires a search that ran to completion - the same rule the opening-gap one is held to,
        /// for the same reason: "nothing within five metres" is a recorded fact, while a lookup that found
        /// nothing because it timed out is none at all.
        /// </summary>
        private static Proximity? ToProximity(ProximityMeasurement measured)
        {
            // This never returns null, even though the return type allows it. Each of the three
            // figures is resolved on its own.
            return new Proximity(
                Figure(measured.ToFreeEdge, measured.HasNoFreeEdge, measured.FreeEdgeNote),
                Figure(measured.ToDoorOrWindow, measured.HasNoDoorOrWindow, measured.DoorNote),
                Figure(measured.ToSlab, measured.HasNoSlab, measured.SlabNote));
        }

        private static ProximityFigure Figure(Length? distance, bool absent, string? note)
        {
            // A measured distance wins, even when the absent flag is also set.
            if (distance.HasValue)
            {
                return ProximityFigure.At(distance.Value, note);
            }

            // An absence the search never confirmed is no figure at all - recording it as absent would
            // pass the question on an opening that was never actually measured.
            if (!absent)
            {
                return ProximityFigure.Unestablished(string.IsNullOrWhiteSpace(note) ? "not established" : note!);
            }

            // An absent question is an answer, recorded as its own provenance.
            return ProximityFigure.Absent(note);
        }

        /// <summary>
        /// Says it in the report AND the log - a gap that only appears in the second is exactly what
        /// the project team does not see.
        /// </summary>
        private void ReportUnreadableSources(IReadOnlyList<Ports.Revit.ModelSourceStatus> sources, IProgressReporter progress)
        {
            foreach (Ports.Revit.ModelSourceStatus status in sources)
            {
                // Only sources flagged as a silent gap are reported. Sources that were read
                // normally, or whose failure is already visible, are not repeated here.
                if (!status.IsSilentGap)
                {
                    continue;
                }

                // A missing note still produces a line, so an unread source is never left
                // unmentioned.
                string text =
                    $"'{status.Source.DisplayName}' was not read: {status.Note ?? "no reason given"}. " +
                    "Anything inside it is missing from this scan.";

                _logger.Warn(text);
                // It is written to the progress reporter as well as the log, so the warning
                // reaches the report and not only the log file.
                progress.ReportWarning(text);
            }
        }
    }
}
