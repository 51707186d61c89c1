using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Revit;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Assembles an <see cref="OpeningConfiguration"/> from the raw intersection
    /// results the Revit application adapter produces.
    ///
    /// This type is the boundary between what Revit reports and what the
    /// engineer is told:
    ///
    /// 1. Unsearchable openings. Openings with no bounding box are included
    ///    with an explicit GeometryFailed outcome, so the report never says
    ///    "no penetrations" for a host it did not actually test.
    /// 2. Per-service diagnostics. Service-specific failures are kept with
    ///    the penetration they belong to.
    /// 3. Annular gap provenance. Every derived figure carries a provenance
    ///    stating how it was obtained, or why it could not be.
    ///
    /// This type has no Application, UIApplication or wrapper dependencies
    /// of any kind, so it is fully testable.
    /// </summary>
    public sealed class PenetrationAssembler
    {
        private readonly IntersectionSettings _settings;
        private readonly ServiceClassifier _classifier;

        public PenetrationAssembler(
            IntersectionSettings settings,
            ServiceClassificationSettings classification = null)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            // A null classification falls back to the default settings, so classification always
            // has rules to work from.
            _classifier = new ServiceClassifier(
                classification ?? ServiceClassificationSettings.CreateDefault());
        }

        /// <summary>
        /// Builds one <see cref="OpeningConfiguration"/>.
        ///
        /// <paramref name="testedServices"/> and <paramref name="results"/>
        /// must be the same length and correspond index for index: each
        /// result is the outcome of intersecting the opening with the
        /// corresponding service. They are passed as two collections rather
        /// than one so that only services that were genuinely tested are
        /// paired with results, and not the synthetic placeholder added
        /// below for unsearchable openings.
        /// </summary>
        public OpeningConfiguration Assemble(
            BwicOpening opening,
            HostConstruction host,
            IReadOnlyList<MepCandidate> testedServices,
            IReadOnlyList<IntersectionResult> results,
            bool wasSearchable,
            IReadOnlyList<HostConstruction> alsoCrossed = null)
        {
            if (opening == null)
            {
                throw new ArgumentNullException(nameof(opening));
            }
            if (testedServices == null)
            {
                throw new ArgumentNullException(nameof(testedServices));
            }
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }
            // Pairing is by index, so unequal lengths are refused rather than truncated.
            if (testedServices.Count != results.Count)
            {
                throw new ArgumentException(
                    $"Expected one result per tested service, but got {results.Count} results for " +
                    $"{testedServices.Count} services. A mismatch here would attribute an intersection " +
                    "to the wrong element.",
                    nameof(results));
            }

            var penetrations = new List<Penetration>(testedServices.Count);
            for (int i = 0; i < testedServices.Count; i++)
            {
                MepCandidate service = testedServices[i];
                IntersectionResult result = results[i];

                penetrations.Add(new Penetration(
                    openingId: opening.Ref.UniqueId,
                    service: ToPenetratingService(
                        service, opening,
                        result.PassesFullyThrough, result.InsulationPassesFullyThrough),
                    outcome: result.Outcome,
                    intersectionVolumeCubicMillimetres: result.IntersectionVolumeCubicMillimetres,
                    passesFullyThrough: result.PassesFullyThrough,
                    clearanceToOpeningEdge: result.ClearanceToOpeningEdge,
                    diagnostic: result.Diagnostic,
                    withinOpening: result.WithinOpening,
                    outsideOpeningCubicMillimetres: result.OutsideOpeningCubicMillimetres));
            }

            // The placeholder is appended after the paired services, so its index is past the end
            // of results. The measurement steps then find no result for it. Its outcome is
            // GeometryFailed, which also stops Fill from reading the opening as empty.
            if (!wasSearchable)
            {
                penetrations.Add(UnsearchablePlaceholder(opening));
            }

            // The gap, clearance and separation each choose their own occupying services from the
            // full penetration list. The placeholder is included in that list.
            AnnularGap gap = EstimateAnnularGap(opening, penetrations);
            ClearanceProfile clearance = MeasureClearance(
                opening, penetrations, results, out string clearanceNote);
            Separation separation = MeasureSeparation(penetrations, results);

            return new OpeningConfiguration(
                opening: opening,
                host: host,
                penetrations: penetrations,
                estimatedAnnularGapMinimum: gap.Minimum,
                estimatedAnnularGapMaximum: gap.Maximum,
                percentageFill: gap.PercentageFill,
                annularGapProvenance: gap.Provenance,
                clearance: clearance,
                separation: separation.Distance,
                separationProvenance: separation.Provenance,
                hostGaps: null,
                hostGapProvenance: null,
                cappingProgression: null,
                fillNote: gap.FillNote,
                clearanceNote: clearanceNote,
                alsoCrossed: alsoCrossed);
        }

        private PenetratingService ToPenetratingService(
            MepCandidate service,
            BwicOpening opening,
            Trilean passesFullyThrough,
            Trilean insulationPassesFullyThrough = Trilean.Indeterminate)
        {
            ServiceClassificationResult classification = _classifier.Classify(service);
            var insulation = InsulationFit.Establish(
                opening, classification.FormFactor,
                service.OuterDiameter, service.Width, service.Height,
                _classifier.ClassifyInsulation(service.Insulation),
                passesFullyThrough,
                insulationPassesFullyThrough);

            return new PenetratingService(
                @ref: service.Ref,
                classification: classification,
                outerDiameter: service.OuterDiameter,
                width: service.Width,
                height: service.Height,
                insulation: insulation,
                systemName: service.SystemName,
                familyName: service.FamilyName,
                typeName: service.TypeName,
                materialNames: service.MaterialNames,
                parameters: service.Parameters,
                runId: service.RunId,
                categoryName: service.CategoryName);
        }

        /// <summary>
        /// The service is built on the opening's own reference, because no element was examined and
        /// there is nothing else to refer to.
        /// </summary>
        private static Penetration UnsearchablePlaceholder(BwicOpening opening)
        {
            // A penetration is created for every opening that could not be
            // searched, so the report and the register can show the engineer
            // that this host was NOT tested rather than implying it was
            // clear. The service is empty because none was examined.
            return new Penetration(
                openingId: opening.Ref.UniqueId,
                service: new PenetratingService(
                    opening.Ref, ServiceClassificationResult.Unknown, null, null, null),
                outcome: IntersectionOutcome.GeometryFailed,
                intersectionVolumeCubicMillimetres: null,
                passesFullyThrough: Trilean.Indeterminate,
                clearanceToOpeningEdge: null,
                diagnostic: "The opening has no bounding box, so no service could be tested against it. " +
                            "This is missing data, not an empty opening.",
                withinOpening: Trilean.Indeterminate);
        }

        private Separation MeasureSeparation(
            IReadOnlyList<Penetration> penetrations,
            IReadOnlyList<IntersectionResult> results)
        {
            var extents = new List<PlanarExtent>();
            var unlocated = new List<string>();
            int occupying = 0;

            for (int i = 0; i < penetrations.Count; i++)
            {
                // Only services established to be in the opening are measured.
                if (!penetrations[i].OccupiesOpening)
                {
                    continue;
                }
                occupying++;

                // The guard on results.Count covers penetrations past the end of results, which is
                // the placeholder appended for an unsearchable opening. Such a penetration is
                // treated as unlocated.
                PlanarExtent? extent = i < results.Count ? results[i]?.ServiceExtent : null;
                if (extent == null)
                {
                    unlocated.Add(ServiceNaming.Describe(penetrations[i]));
                    continue;
                }

                // Extents are widened by insulation before the distance is taken, so the
                // separation is measured between insulated surfaces. One unknown thickness
                // withholds the whole figure, because that service could be the closest pair.
                Envelope envelope = Outside(penetrations[i].Service);
                if (!envelope.IsEstablished)
                {
                    // An insulated service whose thickness the model does not
                    // state has no surface this can be measured to, so its
                    // distance to its neighbour cannot be either.
                    return Separation.None(
                        ServiceNaming.Describe(penetrations[i]) +
                        " is insulated and the model does not state the thickness, so how far apart the " +
                        "services are could not be established.");
                }
                extents.Add(Grow(extent.Value, envelope.AddedPerSide));
            }

            // Whether an opening needs a separation to be stated is decided by
            // the service grouping, so every reader of it agrees.
            if (ServiceGrouping.Count(penetrations, p => p.OccupiesOpening) < 2)
            {
                return new Separation(null, ValueProvenance.Unknown);
            }
            if (occupying < 2)
            {
                return new Separation(null, ValueProvenance.Unknown);
            }
            // A service with no planar extent makes the figure unknown rather than a minimum over
            // only the located ones, which could be larger than the true minimum.
            if (extents.Count < occupying)
            {
                return Separation.None(
                    "Not every service in the opening could be located in its plane, so the distance between " +
                    "them could not be established. Not located: " +
                    string.Join("; ", unlocated) + ".");
            }

            var smallest = ServiceSeparationCalculator.Minimum(extents);
            if (smallest != null)
            {
                return new Separation(smallest, ValueProvenance.MeasuredFromGeometry(
                    "service separation",
                    "The smallest clear distance between any two services in the opening, measured in the " +
                    "opening's own frame over any insulation."));
            }

            return Separation.None("The distance between the services could not be established.");
        }

        /// <summary>
        /// The clear distance to the opening's edge for one penetration, or
        /// <c>null</c> if it cannot be established for it.
        ///
        /// The measured clearance is reduced on every side by the thickness of
        /// any insulation the service carries through the opening.
        /// </summary>
        private static ClearanceProfile MeasuredFor(
            int index,
            IReadOnlyList<Penetration> penetrations,
            IReadOnlyList<IntersectionResult> results)
        {
            // Indexes here refer to penetrations, which line up with results only for tested
            // services. A missing or out-of-range result yields no clearance.
            ClearanceProfile clear = index < results.Count ? results[index]?.Clearance : null;
            if (clear == null)
            {
                return null;
            }

            Envelope envelope = Outside(penetrations[index].Service);
            if (!envelope.IsEstablished)
            {
                // The reading was taken over the bare service and an unstated
                // thickness makes it unknown how much of it the wrapping is, so the
                // distance is reported as unestablished, not as the distance to the
                // bare pipe.
                return null;
            }
            // A zero thickness returns the reading unchanged and keeps its original provenance
            // note.
            if (envelope.AddedPerSide <= 0d)
            {
                return clear;
            }

            // Insulation thickness is taken off each side. Example: a left clearance of 40 mm over
            // 25 mm of insulation becomes 15 mm. The result can go negative when the wrapping is
            // thicker than the measured gap, and it is not clamped.
            return new ClearanceProfile(
                Length.FromMillimetres(clear.Left.Millimetres - envelope.AddedPerSide),
                Length.FromMillimetres(clear.Right.Millimetres - envelope.AddedPerSide),
                Length.FromMillimetres(clear.Bottom.Millimetres - envelope.AddedPerSide),
                Length.FromMillimetres(clear.Top.Millimetres - envelope.AddedPerSide),
                ValueProvenance.MeasuredFromGeometry(
                    "minimum clearance",
                    clear.Provenance.Note + " " + envelope.Premise));
        }

        /// <summary>
        /// The smallest clear distance of any service, reported for the whole
        /// opening.
        /// </summary>
        private static ClearanceProfile Tightest(IReadOnlyList<ClearanceProfile> profiles)
        {
            // Starting at MaxValue relies on the caller always passing at least one profile. An
            // empty list would report MaxValue on every side.
            double left = double.MaxValue;
            double right = double.MaxValue;
            double bottom = double.MaxValue;
            double top = double.MaxValue;

            // Each side is minimised on its own, so the result can combine edges from different
            // services. It is the tightest figure per edge, not one service's profile.
            foreach (ClearanceProfile profile in profiles)
            {
                left = Math.Min(left, profile.Left.Millimetres);
                right = Math.Min(right, profile.Right.Millimetres);
                bottom = Math.Min(bottom, profile.Bottom.Millimetres);
                top = Math.Min(top, profile.Top.Millimetres);
            }

            return new ClearanceProfile(
                Length.FromMillimetres(left),
                Length.FromMillimetres(right),
                Length.FromMillimetres(bottom),
                Length.FromMillimetres(top),
                ValueProvenance.MeasuredFromGeometry(
                    "minimum clearance",
                    "The tightest clear distance to each edge across the " + profiles.Count.ToString(Culture) +
                    " services in this opening, measured in the opening's own frame over any " +
                    "insulation."));
        }

        private static PlanarExtent Grow(PlanarExtent extent, double perSide)
        {
            return extent.GrownBy(perSide);
        }

        private ClearanceProfile MeasureClearance(
            BwicOpening opening,
            IReadOnlyList<Penetration> penetrations,
            IReadOnlyList<IntersectionResult> results,
            out string note)
        {
            note = null;

            var occupying = new List<int>();
            for (int i = 0; i < penetrations.Count; i++)
            {
                // Only services established to be in the opening, and not
                // already answered by their run, have a clearance measured.
                if (penetrations[i].OccupiesOpening &&
                    !ServiceGrouping.AlreadyAnsweredByItsRun(penetrations, penetrations[i]))
                {
                    occupying.Add(i);
                }
            }

            if (occupying.Count == 0)
            {
                note = "No service was established to be in this opening, so there is nothing to measure " +
                       "a clear distance for.";
                return null;
            }

            // The clear distance is the TIGHTEST across every service in the
            // opening, each service's reading taken over its insulation.
            var measured = new List<ClearanceProfile>(occupying.Count);
            for (int i = 0; i < occupying.Count; i++)
            {
                ClearanceProfile profile = MeasuredFor(occupying[i], penetrations, results);
                // One unmeasurable service clears every measured profile, because a minimum over
                // the rest could overstate the clearance.
                if (profile == null)
                {
                    // One service among several could not be measured, and it
                    // may be the tightest, so no figure is issued for any of
                    // them.
                    note = "The clear distance is the tightest across every service in this opening, and " +
                           ServiceNaming.Describe(penetrations[occupying[i]]) +
                           " could not be located in the opening's plane - it may be the tight one, so " +
                           "no figure is stated for any of them.";
                    measured.Clear();
                    break;
                }
                measured.Add(profile);
            }

            // When exactly one profile is measured, that service's own provenance is kept instead
            // of the tightest-of summary.
            if (measured.Count == 1)
            {
                return measured[0];
            }
            if (measured.Count > 1)
            {
                return Tightest(measured);
            }

            // Nothing could be measured, so a single service falls back to an
            // estimate that assumes it is centred in the opening.
            if (occupying.Count != 1)
            {
                return null;
            }

            int index = occupying[0];
            string who = ServiceNaming.Describe(penetrations[index]);
            PenetratingService service = penetrations[index].Service;
            Envelope envelope = Outside(service);

            // Only an explicit False refuses here. Indeterminate still falls back to the centred
            // estimate.
            if (penetrations[index].WithinOpening == Trilean.False)
            {
                // The centred estimate states that the service sits wholly
                // inside the opening, which is false for one established to
                // sit partly outside it, so no clearance is stated for it.
                note = who + " was established to sit partly outside this opening, so the centred " +
                       "estimate does not describe it and no clear distance is stated.";
                return null;
            }

            // The estimate is taken over the opening and whatever insulation the
            // service wears, the same reading the edge clearance uses.
            if (!opening.Width.HasValue || !opening.Height.HasValue)
            {
                note = "The clear distance could not be measured for " + who +
                       ", and the opening states no width and height to fall back on.";
                return null;
            }
            if (!envelope.IsEstablished)
            {
                note = who + " is insulated and the model does not state the thickness, so the clear " +
                       "distance to the opening's edge would be more room than exists.";
                return null;
            }

            double? serviceWidth = null;
            double? serviceHeight = null;
            // Width and height take precedence here, whereas Fill prefers the diameter. A service
            // stating both can be sized differently in the two figures.
            if (service.Width.HasValue && service.Height.HasValue)
            {
                serviceWidth = envelope.Grow(service.Width.Value.Millimetres);
                serviceHeight = envelope.Grow(service.Height.Value.Millimetres);
            }
            else if (service.OuterDiameter.HasValue)
            {
                double d = envelope.Grow(service.OuterDiameter.Value.Millimetres);
                serviceWidth = d;
                serviceHeight = d;
            }

            if (serviceWidth == null || serviceHeight == null)
            {
                note = "The clear distance could not be measured for " + who +
                       ", and it states neither a width and height nor a diameter to fall back on.";
                return null;
            }

            return ClearanceCalculator.Centred(
                opening.Width.Value.Millimetres,
                opening.Height.Value.Millimetres,
                serviceWidth.Value,
                serviceHeight.Value,
                envelope.Premise);
        }

        /// <summary>
        /// A null distance with Unknown provenance means no separation applies, as with fewer than
        /// two services. None carries the reason a figure that did apply could not be found.
        /// </summary>
        private readonly struct Separation
        {
            public Separation(Length? distance, ValueProvenance provenance)
            {
                Distance = distance;
                Provenance = provenance;
            }

            public Length? Distance { get; }
            public ValueProvenance Provenance { get; }

            public static Separation None(string why)
            {
                return new Separation(null, ValueProvenance.FromGeometry("service separation", why));
            }
        }

        /// <summary>
        /// What, per side, a service actually presents to the opening - its barrel
        /// plus any insulation the model states continues through the opening.
        /// </summary>
        private readonly struct Envelope
        {
            private Envelope(bool established, double added, string premise)
            {
                IsEstablished = established;
                AddedPerSide = added;
                Premise = premise;
            }

            public bool IsEstablished { get; }

            public double AddedPerSide { get; }

            public string Premise { get; }

            public static Envelope Bare(string premise)
            {
                return new Envelope(true, 0d, premise);
            }

            public static Envelope Over(double thickness, string premise)
            {
                return new Envelope(true, thickness, premise);
            }

            public static Envelope Unknown(string premise)
            {
                return new Envelope(false, 0d, premise);
            }

            /// <summary>
            /// Insulation covers both sides, so a diameter or side grows by twice the per-side
            /// thickness. Example: 100 mm with 25 mm per side becomes 150 mm.
            /// </summary>
            public double Grow(double millimetres)
            {
                return millimetres + 2 * AddedPerSide;
            }
        }

        private readonly struct AnnularGap
        {
            public AnnularGap(
                Length? minimum,
                Length? maximum,
                double? percentageFill,
                ValueProvenance provenance,
                string fillNote = null)
            {
                Minimum = minimum;
                Maximum = maximum;
                PercentageFill = percentageFill;
                Provenance = provenance;
                FillNote = fillNote;
            }

            public static AnnularGap Unknown => new AnnularGap(
                null, null, null, ValueProvenance.Unknown);

            public Length? Minimum { get; }
            public Length? Maximum { get; }
            public double? PercentageFill { get; }
            public ValueProvenance Provenance { get; }

            /// <summary>
            /// Why the fill figure could not be established, for the issue that
            /// cites it.
            /// </summary>
            public string FillNote { get; }
        }

        /// <summary>
        /// Works out the annular gap for an opening, and admits that it cannot
        /// do so when it cannot.
        ///
        /// The gap is estimated as half the difference between the opening and
        /// service diameters. It assumes the service is concentric, which is
        /// stated as a limitation in the provenance.
        /// </summary>
        private AnnularGap EstimateAnnularGap(BwicOpening opening, IReadOnlyList<Penetration> penetrations)
        {
            // Only services established to be in the opening are measured, and a
            // service already answered by its run is left out.
            var occupying = new List<Penetration>();
            foreach (Penetration candidate in penetrations)
            {
                if (candidate.OccupiesOpening && !ServiceGrouping.AlreadyAnsweredByItsRun(penetrations, candidate))
                {
                    occupying.Add(candidate);
                }
            }

            // How much of the opening the services take up, decided before
            // anything is returned: it does not depend on a single service.
            var fill = Fill(OpeningArea(opening), occupying, penetrations, out string fillNote, out string fillRefusal);

            // An annulus exists only around exactly one service. Zero or several occupying
            // services leave the minimum and maximum null.
            if (occupying.Count != 1)
            {
                // Several services share an opening, or none does: neither has a
                // single annulus, so only the cross-section fill is reported.
                return new AnnularGap(null, null, fill, FillProvenance(fill, fillNote), fillRefusal);
            }

            Penetration penetration = occupying[0];
            // A service only partly inside the opening gets neither an annulus
            // nor a fill.
            if (penetration.WithinOpening == Trilean.False)
            {
                return new AnnularGap(
                    null, null, null,
                    ValueProvenance.FromGeometry(
                        "annular gap",
                        "Not derived: the service is not inside the opening, so there is no clear " +
                        "distance from it to the opening's edge to state."),
                    "the service is not inside the opening, so how much of it the service fills does not " +
                    "describe the arrangement");
            }
            PenetratingService service = penetration.Service;
            Envelope envelope = Outside(service);
            // An unknown insulation thickness withholds the fill as well as the gap. Fill already
            // refuses for the same service, so its refusal text is preferred over the premise.
            if (!envelope.IsEstablished)
            {
                return new AnnularGap(
                    null, null, null,
                    ValueProvenance.FromGeometry("annular gap", envelope.Premise),
                    fillRefusal ?? envelope.Premise);
            }

            // Only an opening whose shape uses an annular gap has one; the
            // others are reported by their minimum clearance.
            if (!ClearanceRules.UsesAnnularGap(opening.Shape))
            {
                return new AnnularGap(
                    null, null, fill,
                    ValueProvenance.FromGeometry(
                        "annular gap",
                        "Not applicable: this opening is not circular, so it has no annulus. The clear " +
                        "distance to its edges is reported as a minimum clearance." +
                        (fillNote == null ? string.Empty : " Percentage fill: " + fillNote + ".")),
                    fillRefusal);
            }

            // The annulus is derived from diameters, so a service with no
            // diameter derives no gap.
            if (service.FormFactor != ServiceFormFactor.Circular || service.OuterDiameter == null)
            {
                return new AnnularGap(
                    null, null, fill, FillProvenance(fill, fillNote), fillRefusal);
            }

            double grownDiameter = envelope.Grow(service.OuterDiameter.Value.Millimetres);

            // An opening that is not circular has already returned above, so only a missing
            // diameter can fail this test. A circular opening known only by width and height gets
            // a fill but no annulus.
            if (opening.Shape == OpeningShape.Circular && opening.Diameter != null)
            {
                double openingDiameter = opening.Diameter.Value.Millimetres;
                // Equal diameters are treated as too big as well, so the reported gap is always
                // strictly positive.
                if (grownDiameter >= openingDiameter)
                {
                    return TooBig(
                        grownDiameter, openingDiameter.ToString("0.#", Culture) +
                        " mm opening", fill, fillRefusal);
                }

                // Example: a 150 mm opening around a 100 mm pipe wrapped in 10 mm of insulation
                // (120 mm overall) gives (150 − 120) / 2 = 15 mm. Minimum and maximum are the same
                // because concentricity is assumed.
                double gap = (openingDiameter - grownDiameter) / 2.0;
                return new AnnularGap(
                    Length.FromMillimetres(gap),
                    Length.FromMillimetres(gap),
                    fill,
                    ValueProvenance.FromGeometry(
                        "annular gap",
                        "Calculated from the opening and service diameters, assuming the service is " +
                        "concentric. " + envelope.Premise),
                    fillRefusal);
            }

            // No opening diameter to derive an annulus from, so only the fill
            // is reported.
            return new AnnularGap(null, null, fill, FillProvenance(fill, fillNote), fillRefusal);
        }

        /// <summary>
        /// Insulation of unknown kind is treated as none, so the figure is to the bare service, and
        /// the premise says so. Insulation that stops at the opening also reads as bare, whatever
        /// its thickness. Only continuing insulation of unstated thickness makes the envelope
        /// unknown.
        /// </summary>
        private static Envelope Outside(PenetratingService service)
        {
            InsulationSpec insulation = service.Insulation;
            if (insulation == null || insulation.Kind == InsulationKind.Unknown)
            {
                return Envelope.Bare("No insulation is recorded, so this is the clearance to the bare service.");
            }
            if (insulation.Kind == InsulationKind.None)
            {
                return Envelope.Bare("The model states the service is not insulated.");
            }
            if (insulation.Continuity == InsulationContinuity.InterruptedAtOpening)
            {
                return Envelope.Bare(
                    "The insulation is recorded as stopping at the opening, so this is the clearance to the " +
                    "bare service.");
            }
            if (!insulation.Thickness.HasValue)
            {
                return Envelope.Unknown(
                    "The service is insulated and the model does not state the thickness, so what the service " +
                    "presents to the opening is unknown.");
            }

            double thickness = insulation.Thickness.Value.Millimetres;
            return Envelope.Over(
                thickness,
                "Measured over " + thickness.ToString("0.#", Culture) +
                " mm of insulation on each side, not to the bare service.");
        }

        private static AnnularGap TooBig(double diameter, string opening, double? fill, string refusal = null)
        {
            return new AnnularGap(
                null, null, fill,
                ValueProvenance.FromGeometry(
                    "annular gap",
                    "The service (" + diameter.ToString("0.#", Culture) + " mm) is not smaller than the " + opening +
                    ", so no gap could be established."),
                refusal);
        }

        /// <summary>
        /// The area the opening offers the services, in the units of its own
        /// reading, for the fill to be a fraction of - or <c>null</c> where the
        /// opening states nothing to work from.
        /// </summary>
        private static double? OpeningArea(BwicOpening opening)
        {
            // An opening with a diameter is read as a circle even when width and height are also
            // stated. Circle radius 75 mm gives about 17,671 mm².
            if (opening.Shape == OpeningShape.Circular && opening.Diameter != null)
            {
                double openingRadius = opening.Diameter.Value.Millimetres / 2.0;
                return Math.PI * openingRadius * openingRadius;
            }

            if (opening.Width == null || opening.Height == null)
            {
                return null;
            }
            double width = opening.Width.Value.Millimetres;
            double height = opening.Height.Value.Millimetres;

            // A circular opening with no diameter falls back to the smaller of width and height.
            // Example: 200 by 210 gives a 200 mm circle of about 31,416 mm².
            if (opening.Shape == OpeningShape.Circular)
            {
                double d = Math.Min(width, height);
                double r = d / 2.0;
                return Math.PI * r * r;
            }

            // A slot is taken as a rectangle plus two semicircular ends. Example: 100 by 300 gives
            // 200 × 100 + π × 50² ≈ 27,854 mm².
            if (opening.Shape == OpeningShape.Slotted)
            {
                double shortSide = Math.Min(width, height);
                double longSide = Math.Max(width, height);
                double r = shortSide / 2.0;
                return (longSide - shortSide) * shortSide + Math.PI * r * r;
            }

            return width * height;
        }

        /// <summary>
        /// The proportion of the opening's area the services it carries take up,
        /// each service measured over its insulation: a circle by its diameter
        /// and a rectangle by its width and height.
        ///
        /// Services that overlap are counted twice, so where the services come to
        /// more than the opening holds the fill cannot be established at all.
        /// </summary>
        private static double? Fill(
            double? openingArea, IReadOnlyList<Penetration> occupying,
            IReadOnlyList<Penetration> all, out string working, out string refusal)
        {
            working = null;
            refusal = null;
            // A zero or negative area would divide to infinity or a negative fraction, so it is
            // treated the same as an area that is not stated.
            if (openingArea == null || openingArea <= 0d)
            {
                refusal = "the opening's own size is not established, so there is nothing for the services " +
                          "to be a proportion of";
                return null;
            }

            // An empty occupying list reports zero fill only when every tested service came back
            // NoIntersection. Any other outcome, including the GeometryFailed placeholder for an
            // unsearchable opening, makes the fill unknown instead of 0%.
            if (occupying.Count == 0)
            {
                // An opening is read as empty only when every service tested
                // against it was found not to intersect it.
                foreach (Penetration penetration in all)
                {
                    if (penetration.Outcome != IntersectionOutcome.NoIntersection)
                    {
                        refusal = Name(penetration) + " could not be established as either inside or " +
                                  "outside this opening, so the opening cannot be read as empty";
                        return null;
                    }
                }

                working = "no service occupies this opening";
                return 0d;
            }

            var contributions = new List<string>(occupying.Count);
            double served = 0d;
            foreach (Penetration penetration in occupying)
            {
                PenetratingService service = penetration.Service;
                Envelope envelope = Outside(service);

                if (!envelope.IsEstablished)
                {
                    refusal = Name(penetration) + " is insulated to a thickness the model does not state, so " +
                              "what it presents to the opening is unknown";
                    return null;
                }

                // A stated diameter takes precedence over width and height. A service carrying
                // both is counted as a circle, so a duct with a diameter and a rectangle is read
                // as round here.
                if (service.OuterDiameter != null)
                {
                    // Insulation is added to both sides of the barrel. Example: a 100 mm pipe with
                    // 25 mm of insulation presents 150 mm, an area of about 17,671 mm².
                    double grownDiameter = envelope.Grow(service.OuterDiameter.Value.Millimetres);
                    double radius = grownDiameter / 2.0;
                    served += Math.PI * radius * radius;
                    contributions.Add("a " + Mm(grownDiameter) + " diameter service");
                }
                else if (service.Width != null && service.Height != null)
                {
                    double grownWidth = envelope.Grow(service.Width.Value.Millimetres);
                    double grownHeight = envelope.Grow(service.Height.Value.Millimetres);
                    served += grownWidth * grownHeight;
                    contributions.Add("a " + Mm(grownWidth) + " by " + Mm(grownHeight) + " service");
                }
                else
                {
                    // The whole fill is refused rather than computed from the rest, because
                    // leaving one service out can only make the figure smaller than the truth.
                    refusal = Name(penetration) + " states no width and height and no diameter, so the area it " +
                              "presents to the opening could not be established. A fill computed from the " +
                              "other services would understate the one figure a documented cap is written against";
                    return null;
                }
            }

            working = string.Join(", ", contributions.ToArray()) + " - " + Area(served) +
                      " in all - in an opening of " + Area(openingArea.Value);
            // Served area can exceed the opening because overlapping services are summed twice.
            // Example: two 100 mm pipes are about 15,708 mm² in a 150 mm circular opening of about
            // 17,671 mm², a fraction of about 0.889. A third such pipe takes it to about 1.33,
            // which is refused below rather than clamped to 100%.
            double fraction = served / openingArea.Value;
            if (fraction > 1d)
            {
                // More than the opening holds: either it is overfull or the
                // services overlap and have been counted twice.
                refusal = "the services measured come to " + (fraction * 100d).ToString("0.#", Culture) +
                          "% of the opening, which is more than it can hold. Either the opening is overfull or " +
                          "services in it overlap each other and have been counted twice; both need somebody to " +
                          "look. " + working;
                return null;
            }
            return fraction;
        }

        private static string Name(Penetration penetration)
        {
            return ServiceNaming.Describe(penetration);
        }

        private static ValueProvenance FillProvenance(double? fill, string working)
        {
            return fill != null
                ? ValueProvenance.FromGeometry(
                    "percentage fill",
                    "Calculated from the opening and service cross-sections, measured over any insulation. " +
                    "Services that overlap are counted twice, so this is an upper bound." +
                    (working == null ? string.Empty : " " + working + "."))
                : ValueProvenance.Unknown;
        }

        private static string Mm(double millimetres)
        {
            return millimetres.ToString("0.#", CultureInfo.InvariantCulture) + " mm";
        }

        private static string Area(double squareMillimetres)
        {
            return (squareMillimetres / 1e6).ToString("0.###", CultureInfo.InvariantCulture) + " m2";
        }

        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;
    }
}
