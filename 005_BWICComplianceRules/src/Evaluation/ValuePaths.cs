/*
 * Maps the path strings that catalogue criteria name to functions that produce a CriterionValue,
 * kept in two static tables that are built once and only read afterwards. One table reads a
 * ModelSubject (what was established about a model), the other reads a SystemSubject (what a
 * catalogue entry states). A caller can check a path with IsKnownModelPath or IsKnownSystemPath,
 * then call ResolveModel or ResolveSystem, which look up the resolver and run it on the subject.
 * Data that is not there becomes Missing with a reason. Enumerations go through Named, lengths
 * become millimetre measures, and a service known to sit outside its opening becomes Violated. The
 * private helpers at the end build the shared reason texts and values that both tables use.
 */
namespace BWICCompliance.Rules.Evaluation {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using BWICCompliance.Core.Model.Library;
    using BWICCompliance.Core.Model.Modelling;
    using BWICCompliance.Core.Model.Values;
    using BWICCompliance.Core.Services;

    /// <summary>
    /// Resolves the paths a catalogue criterion may name. Some are resolved against what this engine has established
    /// about a model, others against what a catalogue entry states about its subject.
    /// <para>
    /// A path absent from these tables is one this engine refuses to read.
    /// </para>
    /// <para>
    /// The two namespaces are deliberately separate dictionaries: the side a term sits on decides which one it is
    /// looked up in.
    /// </para>
    /// </summary>
    public static class ValuePaths {
        /// <summary>
        /// Reason given when a catalogue record's enumerated field holds its unknown or unstated
        /// value. Only the system-side resolvers pass it to Named as whenUnknown, so model-side
        /// unknowns keep Named's default "not established".
        /// </summary>
        private const string TheRecordIsSilent = "the record does not state it";

        /// <summary>
        /// The shape of every entry in ModelPaths: a resolver's only input is the subject, plus the
        /// static helpers below.
        /// </summary>
        public delegate CriterionValue ModelResolver(ModelSubject subject);
        public delegate CriterionValue SystemResolver(SystemSubject subject);

        /// <summary>
        /// The ordinal comparer makes lookups exact and case-sensitive, so "host.Kind" does not
        /// match "host.kind" and ResolveModel would throw for it. Keys such as "constant.TRUE" also
        /// appear in SystemPaths. Which entry applies depends only on which Resolve method the
        /// caller uses.
        /// </summary>
        private static readonly Dictionary<string, ModelResolver> ModelPaths =
            new Dictionary<string, ModelResolver>(StringComparer.Ordinal) {
                ["host.kind"] = s => s.Host == null
                    ? CriterionValue.Missing("no host resolved")
                    : Named(s.Host.Kind, unknown: s.Host.Kind == HostKind.Unknown),
                ["host.materialFamily"] = s => s.Host == null
                    ? CriterionValue.Missing("no host resolved")
                    : s.Host.MaterialFamily == HostMaterialFamily.Unknown
                        ? CriterionValue.Missing(DescribeHost(s.Host, "states no construction"))
                        : Named(s.Host.MaterialFamily, confidence: s.Host.MaterialProvenance.Confidence),
                ["host.thickness"] = s => s.Host == null
                    ? CriterionValue.Missing("no host resolved")
                    : s.Host.Thickness.HasValue
                        ? CriterionValue.Measure(s.Host.Thickness.Value.Millimetres, "mm", s.Host.ThicknessProvenance.Confidence)
                        : CriterionValue.Missing(DescribeHost(s.Host, "states no thickness")),
                ["host.fireRating"] = s => s.Host == null
                    ? CriterionValue.Missing("no host resolved")
                    : s.Host.FireRating == null
                        ? CriterionValue.Missing(DescribeHost(s.Host, "states no fire rating"))
                        : CriterionValue.Of(s.Host.FireRating),
                ["host.isLoadBearing"] = s => s.Host == null
                    ? CriterionValue.Missing("no host resolved")
                    : CriterionValue.Of(s.Host.IsLoadBearing),
                ["service.type"] = s => s.Service == null
                    ? CriterionValue.Missing("no service")
                    : Named(s.Service.Classification.Type, !s.Service.Classification.IsTypeEstablished, s.Service.Classification.TypeConfidence),
                // A material conflict, or names set aside as not the service's material, are reported as the reason
                // rather than as the ordinary miss.
                ["service.material"] = s => s.Service == null
                    ? CriterionValue.Missing("no service")
                    : s.Service.Classification.MaterialConflict != null
                        ? CriterionValue.Missing(s.Service.Classification.MaterialConflict)
                        : s.Service.Classification.Material == ServiceMaterial.Unknown && s.Service.Classification.MaterialNamesIgnored.Count > 0
                            ? CriterionValue.Missing(
                                $"the material name(s) this element carries are recorded as not the service's material: {string.Join(", ", s.Service.Classification.MaterialNamesIgnored)}. Nothing else on the element states one.")
                            : Named(s.Service.Classification.Material, !s.Service.Classification.IsMaterialEstablished, s.Service.Classification.MaterialConfidence),
                ["service.material.applies"] = s => s.Service == null
                    ? CriterionValue.Missing("no service")
                    : ServiceMaterialRelevance.Of(s.Service.Classification.Type) switch {
                        MaterialRelevance.Yes => CriterionValue.Of(Trilean.True),
                        MaterialRelevance.Unknown => CriterionValue.Missing("service kind not established"),
                        _ => CriterionValue.Of(Trilean.False),
                    },
                ["service.formFactor"] = s => s.Service == null
                    ? CriterionValue.Missing("no service")
                    : Named(s.Service.Classification.FormFactor, unknown: s.Service.Classification.FormFactor == ServiceFormFactor.Unknown),
                ["service.outerDiameter"] = s => Measure(s.Service?.OuterDiameter, "service diameter"),
                ["service.width"] = s => Measure(s.Service?.Width, "service width"),
                ["service.height"] = s => Measure(s.Service?.Height, "service height"),
                ["service.insulation.present"] = s => s.Service == null
                    ? CriterionValue.Missing("no service")
                    : CriterionValue.Of(Presence(s.Service.Insulation)),
                ["service.insulation.presence"] = s => {
                    // Presence already gives Indeterminate when the service or its insulation is
                    // null. Unlike "service.insulation.present", which passes Indeterminate on as
                    // a value, this path turns every Indeterminate into Missing.
                    var present = Presence(s.Service?.Insulation);
                    // Only True or False reaches CriterionValue.Of here. For example, insulation
                    // of unknown kind with neither thickness nor material name gives Indeterminate
                    // and so Missing.
                    return present == Trilean.Indeterminate ? CriterionValue.Missing("insulation not established") : CriterionValue.Of(present);
                },
                ["service.insulation.kind"] = s => s.Service?.Insulation != null
                    ? Named(s.Service.Insulation.Kind, unknown: s.Service.Insulation.Kind == InsulationKind.Unknown, s.Service.Insulation.Provenance.Confidence)
                    : CriterionValue.Missing("insulation not established"),
                ["service.insulation.thickness"] = s => Measure(s.Service?.Insulation?.Thickness, "insulation thickness", s.Service?.Insulation?.Provenance),
                ["service.insulation.continuity"] = s => s.Service?.Insulation == null
                    ? CriterionValue.Missing("insulation not established")
                    : s.Service.Insulation.Continuity != InsulationContinuity.Unknown
                        ? Named(s.Service.Insulation.Continuity)
                        : CriterionValue.Missing(WhyContinuityIsOpen(s)),
                ["opening.width"] = s => Measure(s.Opening.Width, "opening width", s.Opening.DimensionProvenance),
                ["opening.height"] = s => Measure(s.Opening.Height, "opening height", s.Opening.DimensionProvenance),
                ["opening.diameter"] = s => Measure(s.Opening.Diameter, "opening diameter", s.Opening.DimensionProvenance),
                ["opening.annularGap"] = s => {
                    // Only an explicit False for WithinOpening short-circuits. A null penetration
                    // or an Indeterminate result falls through to the measured gap. The same guard
                    // opens annularGapMin, percentageFill and clearGap.
                    if (s.Penetration != null && s.Penetration.WithinOpening == Trilean.False) {
                        return CriterionValue.Violated("not inside the opening",
                            "The service is not inside the opening, so it has no clear distance to the opening's edge. Nothing documented for this opening covers a service that sits partly outside it.");
                    }
                    // The larger of the two annular gap figures, in millimetres, carrying the
                    // confidence of GapProvenance. With no figure the criterion stays open.
                    return s.Configuration.AnnularGapMax.HasValue
                        ? CriterionValue.Measure(s.Configuration.AnnularGapMax.Value.Millimetres, "mm", s.Configuration.GapProvenance.Confidence)
                        : CriterionValue.Missing("annular gap not established");
                },
                ["opening.annularGapMin"] = s => {
                    // The same containment guard as annularGap. A service known to be outside the
                    // opening has no minimum gap either.
                    if (s.Penetration != null && s.Penetration.WithinOpening == Trilean.False) {
                        return CriterionValue.Violated("not inside the opening",
                            "The service is not inside the opening, so it has no clear distance to the opening's edge. Nothing documented for this opening covers a service that sits partly outside it.");
                    }
                    // Shares GapProvenance with AnnularGapMax, so both gap figures report the same
                    // confidence.
                    return s.Configuration.AnnularGapMin.HasValue
                        ? CriterionValue.Measure(s.Configuration.AnnularGapMin.Value.Millimetres, "mm", s.Configuration.GapProvenance.Confidence)
                        : CriterionValue.Missing("annular gap not established");
                },
                ["opening.serviceWithinOpening"] = s => s.Penetration == null
                    ? CriterionValue.Missing("no penetration to test")
                    : s.Penetration.WithinOpening == Trilean.Indeterminate && !string.IsNullOrWhiteSpace(s.Penetration.Diagnostic)
                        ? CriterionValue.Missing(s.Penetration.Diagnostic!)
                        : CriterionValue.Of(s.Penetration.WithinOpening),
                ["opening.percentageFill"] = s => {
                    // Fill is only meaningful for a service inside the opening, so a known False
                    // is reported before any fill figure is read.
                    if (s.Penetration != null && s.Penetration.WithinOpening == Trilean.False) {
                        return CriterionValue.Violated("not inside the opening",
                            "The service is not inside the opening, so how much of the opening it fills does not describe the arrangement. Nothing documented for this opening covers a service that sits partly outside it.");
                    }
                    // PercentageFill is held as a fraction and scaled to percent. For example,
                    // 0.35 becomes 35 with unit "%". When there is no figure, FillNote supplies
                    // the reason if it is set.
                    return s.Configuration.PercentageFill.HasValue
                        ? CriterionValue.Measure(s.Configuration.PercentageFill.Value * 100d, "%", s.Configuration.GapProvenance.Confidence)
                        : CriterionValue.Missing(s.Configuration.FillNote ?? "fill not established");
                },
                ["opening.shape"] = s => s.Configuration.Opening.Shape == OpeningShape.Unknown
                    ? CriterionValue.Missing("the shape of the opening could not be established")
                    : CriterionValue.Enumeration(
                        s.Configuration.Opening.Shape.ToString(),
                        LibraryRowProjector.Words(s.Configuration.Opening.Shape),
                        ParseConfidence.Verified),
                // The reading the clearance term affords is chosen by the opening's shape, so a catalogue criterion reads
                // the same word `ClearanceRules.For` gives rather than restating the rule per shape.
                ["opening.clearanceRule"] = s => CriterionValue.Enumeration(
                    ClearanceRules.For(s.Configuration.Opening.Shape).ToString(),
                    null,
                    ParseConfidence.Verified),
                ["opening.minimumClearance"] = s => {
                    // Here containment comes from Clearance.IsContained rather than from
                    // Penetration.WithinOpening. A clearance that exists but is not contained
                    // yields Violated naming its TightestSide.
                    if (s.Configuration.Clearance != null) {
                        // A contained clearance reports its Minimum in millimetres with the
                        // clearance's own provenance confidence.
                        return s.Configuration.Clearance.IsContained
                            ? CriterionValue.Measure(s.Configuration.Clearance.Minimum.Millimetres, "mm", s.Configuration.Clearance.Provenance.Confidence)
                            : CriterionValue.Violated("not inside the opening",
                                $"Service not fully contained: the service crosses the {s.Configuration.Clearance.TightestSide} edge of the opening. Nothing documented for this opening covers a service that sits partly outside it.");
                    }
                    // Because adds the first non-blank note, preferring ClearanceNote over the
                    // penetration diagnostic. For example, ClearanceNote null and Diagnostic "  D
                    // " give "minimum clearance not established. D".
                    return CriterionValue.Missing("minimum clearance not established" + Because(s.Configuration.ClearanceNote, s.Penetration?.Diagnostic));
                },
                // The gap term folds the two breakdowns into one number, so it is resolved here rather than looked at
                // twice: the measured annular gap when there is one, otherwise the distance to the nearest edge.
                ["opening.clearGap"] = s => {
                    // The order of the checks decides the answer: a known-outside service first,
                    // then the annular gap, then the clearance. An annular gap therefore wins even
                    // when a clearance is also present.
                    if (s.Penetration != null && s.Penetration.WithinOpening == Trilean.False) {
                        return CriterionValue.Violated("not inside the opening",
                            "The service is not inside the opening, so it has no clear distance to the opening's edge. Nothing documented for this opening covers a service that sits partly outside it.");
                    }
                    // The preferred reading: when an annular gap was measured, the clearance is
                    // never consulted.
                    if (s.Configuration.AnnularGapMax.HasValue) {
                        // The same number is both the measure and the source of its label text.
                        double gap = s.Configuration.AnnularGapMax.Value.Millimetres;
                        // The "0.#" format rounds to at most one decimal with invariant culture.
                        // For example, 12.34 gives "12.3 mm annular gap" and 12.0 gives "12 mm
                        // annular gap".
                        return CriterionValue.Measure(gap, "mm", s.Configuration.GapProvenance.Confidence,
                            $"{gap.ToString("0.#", CultureInfo.InvariantCulture)} mm annular gap");
                    }
                    // With neither a gap nor a clearance, the reason takes the first non-blank
                    // note, from ClearanceNote or then the penetration diagnostic.
                    if (s.Configuration.Clearance == null) {
                        return CriterionValue.Missing("no clear distance to the opening's edge was established" + Because(s.Configuration.ClearanceNote, s.Penetration?.Diagnostic));
                    }
                    // A clearance that crosses an edge is reported the same way as in
                    // opening.minimumClearance, naming the side it crosses.
                    if (!s.Configuration.Clearance.IsContained) {
                        return CriterionValue.Violated("not inside the opening",
                            $"Service not fully contained: the service crosses the {s.Configuration.Clearance.TightestSide} edge of the opening. Nothing documented for this opening covers a service that sits partly outside it.");
                    }
                    // Fallback reading: the distance to the nearest edge, labelled differently so
                    // that the two sources can be told apart in the text.
                    double minimum = s.Configuration.Clearance.Minimum.Millimetres;
                    // Same "0.#" formatting. For example, 7.96 gives "8 mm to the nearest edge".
                    return CriterionValue.Measure(minimum, "mm", s.Configuration.Clearance.Provenance.Confidence,
                        $"{minimum.ToString("0.#", CultureInfo.InvariantCulture)} mm to the nearest edge");
                },
                ["opening.distanceToFreeEdge"] = s => Proximity(s.Configuration.Proximity.FreeEdge),
                ["opening.distanceToDoorOrWindow"] = s => Proximity(s.Configuration.Proximity.DoorOrWindow),
                ["opening.distanceToSlab"] = s => Proximity(s.Configuration.Proximity.Slab),
                ["opening.openingSeparation"] = s => Proximity(s.Configuration.OpeningSeparation, s.Configuration.OpeningSeparationProvenance.Confidence),
                ["opening.serviceSeparation"] = s => s.Configuration.ServiceSeparation.HasValue
                    ? CriterionValue.Measure(s.Configuration.ServiceSeparation.Value.Millimetres, "mm", s.Configuration.SeparationProvenance.Confidence)
                    : CriterionValue.Missing("distance between services not established" + Because(s.Configuration.SeparationProvenance.Note)),
                ["opening.hasSeveralServices"] = s => CriterionValue.Enumeration(s.Configuration.ServiceCount > 1 ? "True" : "False", confidence: ParseConfidence.Verified),
                ["opening.serviceCount"] = s => {
                    // ServiceCount counts every service occupying the opening.
                    // "opening.hasSeveralServices" reads it without regard to confirmation.
                    int counted = s.Configuration.ServiceCount;
                    // Services whose presence in the opening was confirmed, used to decide whether
                    // the count can be trusted.
                    int confirmed = s.Configuration.ConfirmedServiceCount;
                    // A count is given only when every counted service is confirmed. Otherwise the
                    // number is left open rather than guessed.
                    if (confirmed == counted) {
                        // For example, 2 counted and 2 confirmed gives Count(2).
                        return CriterionValue.Count(counted);
                    }
                    // Reasons for the unconfirmed services, taken from the occupying penetrations.
                    // The list may be empty.
                    var why = ServiceNaming.Unconfirmed(s.Configuration.OccupyingPenetrations);
                    // For example, 3 counted and 2 confirmed with reasons R1 and R2 gives "2
                    // service(s) confirmed in the opening and 1 not confirmed, so how many are in
                    // it is not established: R1; R2". With no reasons, the colon part is dropped.
                    return CriterionValue.Missing($"{confirmed.ToString(CultureInfo.InvariantCulture)} service(s) confirmed in the opening and {(counted - confirmed).ToString(CultureInfo.InvariantCulture)} not confirmed, so how many are in it is not established"
                        + (why.Count == 0 ? string.Empty : ": " + string.Join("; ", why)));
                },
                ["opening.geometryProven"] = s => s.Service == null || s.Penetration == null
                    ? CriterionValue.Of(Trilean.Indeterminate)
                    : CriterionValue.Of(s.Penetration.PassesFullyThrough),
                // The project's minimum evidence basis. Unset when the policy is not a project one, or the project set none.
                ["policy.minimumEvidenceBasis"] = s => s.Policy.MinimumEvidenceBasis.HasValue
                    ? CriterionValue.Enumeration(s.Policy.MinimumEvidenceBasis.Value.ToString())
                    : CriterionValue.Missing("no project minimum set"),
                // Constants: a Quantity side with no measured value.
                ["constant.VERIFIED"] = _ => CriterionValue.Enumeration(LifecycleState.Verified.ToString()),
                ["constant.TRUE"] = _ => CriterionValue.Of(Trilean.True),
                ["constant.NONE"] = _ => CriterionValue.Enumeration(InsulationKind.None.ToString()),
            };

        /// <summary>
        /// Resolvers over a catalogue entry. Enumerated unknowns report TheRecordIsSilent. Where an
        /// enumerated material or kind needs the document's own words and detail text exists,
        /// DocumentedWords supplies both the scope value and its description, in place of the enum
        /// name. An insulation kind that is absent but has detail text is read as
        /// InsulationKind.Other with that detail. Only the first insulation rule is consulted.
        /// clearGapMm falls back to MinimumClearance when the annular gap IsUnbounded.
        /// maxPercentageFill and maxServicesPerOpening are built as upper bounds, with fill scaled
        /// from a fraction to percent.
        /// </summary>
        private static readonly Dictionary<string, SystemResolver> SystemPaths =
            new Dictionary<string, SystemResolver>(StringComparer.Ordinal) {
                ["hostSpec.hostKind"] = s => s.Host == null
                    ? CriterionValue.Missing("system states no host")
                    : Named(s.Host.HostKind, unknown: s.Host.HostKind == HostKind.Unknown, whenUnknown: TheRecordIsSilent),
                ["hostSpec.materialFamily"] = s => s.Host == null
                    ? CriterionValue.Missing("system states no host")
                    : DocumentedWords.NeedsTheDocumentsOwnWords(s.Host.MaterialFamily) && !string.IsNullOrWhiteSpace(s.Host.MaterialFamilyDetail)
                        ? CriterionValue.Enumeration(
                            DocumentedWords.Scope(s.Host.MaterialFamily, s.Host.MaterialFamilyDetail),
                            DocumentedWords.Describe(s.Host.MaterialFamily, s.Host.MaterialFamilyDetail),
                            ParseConfidence.Verified)
                        : Named(s.Host.MaterialFamily, unknown: s.Host.MaterialFamily == HostMaterialFamily.Unknown, whenUnknown: TheRecordIsSilent),
                ["hostSpec.rigidity"] = s => s.Host == null
                    ? CriterionValue.Missing("system states no host")
                    : Named(s.Host.Rigidity, unknown: s.Host.Rigidity == RigidityClass.Unstated, whenUnknown: TheRecordIsSilent),
                ["hostSpec.thicknessMm"] = s => s.Host == null
                    ? CriterionValue.Missing("system states no host")
                    : CriterionValue.Of(s.Host.ThicknessMillimetres, "mm"),
                ["hostSpec.requiredFireRating"] = s => s.Host == null
                    ? CriterionValue.Missing("system states no host")
                    : Rating(s.Host.RequiredFireRatingText),

                ["serviceSpec.serviceType"] = s => s.Service == null
                    ? CriterionValue.Missing("system states no service")
                    : Named(s.Service.ServiceType, unknown: s.Service.ServiceType == ServiceType.Unknown, whenUnknown: TheRecordIsSilent),
                ["serviceSpec.material"] = s => s.Service == null
                    ? CriterionValue.Missing("system states no service")
                    : DocumentedWords.NeedsTheDocumentsOwnWords(s.Service.Material) && !string.IsNullOrWhiteSpace(s.Service.MaterialDetail)
                        ? CriterionValue.Enumeration(
                            DocumentedWords.Scope(s.Service.Material, s.Service.MaterialDetail),
                            DocumentedWords.Describe(s.Service.Material, s.Service.MaterialDetail),
                            ParseConfidence.Verified)
                        : Named(s.Service.Material, unknown: s.Service.Material == ServiceMaterial.Unknown, whenUnknown: TheRecordIsSilent),
                ["serviceSpec.formFactor"] = s => s.Service == null
                    ? CriterionValue.Missing("system states no service")
                    : Named(s.Service.FormFactor, unknown: s.Service.FormFactor == ServiceFormFactor.Unknown, whenUnknown: TheRecordIsSilent),
                ["serviceSpec.outerDiameterMm"] = s => s.Service == null
                    ? CriterionValue.Missing("system states no service")
                    : CriterionValue.Of(s.Service.OuterDiameterMillimetres, "mm"),
                ["serviceSpec.widthMm"] = s => s.Service == null
                    ? CriterionValue.Missing("system states no service")
                    : CriterionValue.Of(s.Service.WidthMillimetres, "mm"),
                ["serviceSpec.heightMm"] = s => s.Service == null
                    ? CriterionValue.Missing("system states no service")
                    : CriterionValue.Of(s.Service.HeightMillimetres, "mm"),
                ["serviceSpec.maxServicesPerOpening"] = s => s.Service?.MaxServicesPerOpening is { } count
                    ? CriterionValue.Of(BoundedSpec.UpTo(count), string.Empty)
                    : CriterionValue.Missing("system states no service count"),

                ["serviceSpec.insulation.requirement"] = s => Insulation(s) == null
                    ? CriterionValue.Missing("system states nothing about insulation")
                    : Named(Insulation(s)!.Requirement,
                        unknown: Insulation(s)!.Requirement == InsulationRequirement.Unstated,
                        whenUnknown: TheRecordIsSilent),
                ["serviceSpec.insulation.kind"] = s => Insulation(s)?.Kind is { } kind
                    ? DocumentedWords.NeedsTheDocumentsOwnWords(kind) && !string.IsNullOrWhiteSpace(Insulation(s)!.KindDetail)
                        ? CriterionValue.Enumeration(
                            DocumentedWords.Scope(kind, Insulation(s)!.KindDetail),
                            DocumentedWords.Describe(kind, Insulation(s)!.KindDetail),
                            ParseConfidence.Verified)
                        : Named(kind, unknown: kind == InsulationKind.Unknown, whenUnknown: TheRecordIsSilent)
                    : string.IsNullOrWhiteSpace(Insulation(s)?.KindDetail)
                        ? CriterionValue.Missing("system names no insulation kind")
                        : CriterionValue.Enumeration(
                            DocumentedWords.Scope(InsulationKind.Other, Insulation(s)!.KindDetail),
                            DocumentedWords.Describe(InsulationKind.Other, Insulation(s)!.KindDetail),
                            ParseConfidence.Verified),
                ["serviceSpec.insulation.thicknessMm"] = s => Insulation(s) == null
                    ? CriterionValue.Missing("system states nothing about insulation")
                    : CriterionValue.Of(Insulation(s)!.ThicknessMillimetres, "mm"),
                ["serviceSpec.insulation.continuity"] = s => Insulation(s) == null
                    ? CriterionValue.Missing("system states nothing about insulation")
                    : Named(Insulation(s)!.Continuity,
                        unknown: Insulation(s)!.Continuity == InsulationContinuity.Unknown,
                        whenUnknown: TheRecordIsSilent),

                ["openingSpec.shape"] = s => s.System.OpeningSpec.Shape == OpeningShape.Unknown
                    ? CriterionValue.Missing("the record does not state an opening shape")
                    : CriterionValue.Enumeration(
                        s.System.OpeningSpec.Shape.ToString(),
                        LibraryRowProjector.Words(s.System.OpeningSpec.Shape),
                        ParseConfidence.Verified),
                ["openingSpec.widthMm"] = s => CriterionValue.Of(s.System.OpeningSpec.WidthMillimetres, "mm"),
                ["openingSpec.heightMm"] = s => CriterionValue.Of(s.System.OpeningSpec.HeightMillimetres, "mm"),
                ["openingSpec.diameterMm"] = s => CriterionValue.Of(s.System.OpeningSpec.DiameterMillimetres, "mm"),
                ["openingSpec.annularGapMm"] = s => CriterionValue.Of(s.System.OpeningSpec.AnnularGapMillimetres, "mm"),
                // The distance between services in the opening, owned by the service row. It passes the row's own figure
                // through, but states nothing when the row permits a single service: a distance between two services
                // cannot apply when one cannot be present.
                ["serviceSpec.serviceSeparationMm"] = s => s.Service is null
                    ? CriterionValue.Missing("no service row")
                    : s.Service.MaxServicesPerOpening == 1
                        ? CriterionValue.Missing("the record permits one service in the opening, so it states no distance between services that can apply")
                        : CriterionValue.Of(s.Service.ServiceSeparationMillimetres, "mm"),
                ["openingSpec.minimumClearanceMm"] = s => CriterionValue.Of(s.System.OpeningSpec.MinimumClearanceMillimetres, "mm"),
                // What an opening criterion names when it asks how large the gap around the service must be: the measured
                // annular gap when there is one and the minimum clearance otherwise (the same fold `opening.clearGap`
                // applies to the model side).
                ["openingSpec.clearGapMm"] = s => s.System.OpeningSpec.AnnularGapMillimetres.IsUnbounded
                    ? CriterionValue.Of(s.System.OpeningSpec.MinimumClearanceMillimetres, "mm")
                    : CriterionValue.Of(s.System.OpeningSpec.AnnularGapMillimetres, "mm"),
                ["openingSpec.openingSeparationMm"] = s => CriterionValue.Of(s.System.OpeningSpec.OpeningSeparationMillimetres, "mm"),
                ["openingSpec.distanceToWallEdgeMm"] = s => CriterionValue.Of(s.System.OpeningSpec.DistanceToWallEdgeMillimetres, "mm"),
                ["openingSpec.distanceToOpeningsMm"] = s => CriterionValue.Of(s.System.OpeningSpec.DistanceToOpeningsMillimetres, "mm"),
                ["openingSpec.distanceToSlabMm"] = s => CriterionValue.Of(s.System.OpeningSpec.DistanceToSlabMillimetres, "mm"),
                ["openingSpec.maxPercentageFill"] = s => s.System.OpeningSpec.MaxPercentageFill.HasValue
                    ? CriterionValue.Of(BoundedSpec.UpTo(s.System.OpeningSpec.MaxPercentageFill.Value * 100d), "%")
                    : CriterionValue.Missing("system states no fill limit"),

                ["system.evidenceBasis"] = s => CriterionValue.Enumeration(s.System.EvidenceBasis.ToString()),
                ["system.lifecycleState"] = s => CriterionValue.Enumeration(s.System.LifecycleState.ToString()),
                ["system.dataProvenance"] = s => CriterionValue.Enumeration(s.System.DataProvenance.ToString()),

                ["constant.TRUE"] = _ => CriterionValue.Of(Trilean.True),
            };

        /// <summary>
        /// A read-only view of the model table's keys, useful for listing or checking every
        /// readable path. It reflects the dictionary itself, which is never changed after
        /// initialization.
        /// </summary>
        public static IReadOnlyCollection<string> KnownModelPaths => ModelPaths.Keys;
        /// <summary>
        /// The same for the system table. "constant.TRUE" appears in both key sets.
        /// </summary>
        public static IReadOnlyCollection<string> KnownSystemPaths => SystemPaths.Keys;

        /// <summary>
        /// A null path answers false instead of reaching ContainsKey, which throws on a null key.
        /// </summary>
        public static bool IsKnownModelPath(string? path) => path is not null && ModelPaths.ContainsKey(path);
        /// <summary>
        /// Same null handling for the system table, so validation can run on paths that may be
        /// absent.
        /// </summary>
        public static bool IsKnownSystemPath(string? path) => path is not null && SystemPaths.ContainsKey(path);

        /// <summary>
        /// Resolves a model-side path.
        /// <para>
        /// An unknown path throws rather than returning "unknown": "the model does not say" and "I could not
        /// read this" are not the same answer.
        /// </para>
        /// </summary>
        public static CriterionValue ResolveModel(string path, ModelSubject subject) {
            // An unknown path is a hard failure rather than a Missing value, so a misspelt
            // criterion cannot pass as "not stated". A null path would make TryGetValue throw
            // ArgumentNullException.
            if (!ModelPaths.TryGetValue(path, out var resolver)) {
                // The message quotes the path so that a mistyped catalogue term can be found.
                throw new KeyNotFoundException($"'{path}' is not a value this engine can read from a model.");
            }
            // The resolver runs directly, so any exception it raises reaches the caller unchanged.
            return resolver(subject);
        }

        /// <summary>
        /// System-side counterpart of ResolveModel with the same contract: the path must be a key
        /// of SystemPaths, or KeyNotFoundException is thrown.
        /// </summary>
        public static CriterionValue ResolveSystem(string path, SystemSubject subject) {
            // Same lookup rule as the model side: ordinal and case-sensitive.
            if (!SystemPaths.TryGetValue(path, out var resolver)) {
                // The wording says "tested system", which separates it from the model-side error.
                throw new KeyNotFoundException($"'{path}' is not a value this engine can read from a tested system.");
            }
            // As on the model side, the resolver's result or exception goes straight back to the
            // caller.
            return resolver(subject);
        }

        /// <summary>
        /// Only the first insulation rule of the service is read. With no service row, the
        /// null-conditional Count compares as false, and an empty list also gives null.
        /// </summary>
        private static InsulationSpecRule? Insulation(SystemSubject subject) =>
            subject.Service?.Insulation.Count > 0 ? subject.Service.Insulation[0] : null;

        /// <summary>
        /// A non-blank TypeName is preferred. Otherwise the HostKind name is used, so the text
        /// reads "the host (&lt;kind&gt;) states no thickness".
        /// </summary>
        private static string DescribeHost(HostConstruction host, string what) =>
            string.IsNullOrWhiteSpace(host.TypeName)
                ? $"the host ({host.Kind}) {what}"
                : $"the host ({host.TypeName}) {what}";

        /// <summary>
        /// An enumerated value together with the library's words for it.
        /// <para>
        /// An unknown value is *not* a value, so it is reported as missing with the given reason.
        /// </para>
        /// </summary>
        private static CriterionValue Named<TEnum>(TEnum value, bool unknown = false,
            ParseConfidence confidence = ParseConfidence.Verified,
            string whenUnknown = "not established") where TEnum : struct, Enum {
            // The unknown flag decides alone: when it is set, the value is ignored. Otherwise the
            // enum's name is paired with the library's words and the given confidence.
            return unknown
                ? CriterionValue.Missing(whenUnknown)
                : CriterionValue.Enumeration(value.ToString()!, LibraryRowProjector.Words(value), confidence);
        }

        /// <summary>The first reason that says something, as a trailing sentence; empty when none does.</summary>
        private static string Because(params string?[]? reasons) {
            // Guards against a null array passed directly in place of separate arguments.
            if (reasons == null) {
                // An empty suffix lets callers concatenate without checking.
                return string.Empty;
            }
            // Reasons are tried in the order passed, so the earlier argument wins when several are
            // set.
            foreach (var reason in reasons) {
                // Whitespace-only notes count as saying nothing and are skipped.
                if (!string.IsNullOrWhiteSpace(reason)) {
                    // The reason is trimmed and prefixed with ". " so that it reads as a second
                    // sentence after the base message. For example, " X " gives ". X".
                    return ". " + reason!.Trim();
                }
            }
            // Reached when every reason is null or blank.
            return string.Empty;
        }

        /// <summary>Reads a documented fire rating; text that cannot be read as a rating is reported as missing.</summary>
        private static CriterionValue Rating(string? text) {
            // Blank or whitespace text counts as no rating stated, and the parser is never called.
            if (string.IsNullOrWhiteSpace(text)) {
                // Kept apart from the parse-failure case so that the reason says which of the two
                // occurred.
                return CriterionValue.Missing("system states no rating");
            }
            // A rating the parser leaves Failed is reported as missing with the text quoted,
            // rather than passed on as a rating.
            var rating = FireRatingParser.Parse(text, null);
            // Only a Failed confidence is rejected. Any other confidence passes the parsed rating
            // on as the value.
            return rating.Confidence == ParseConfidence.Failed
                ? CriterionValue.Missing($"'{text}' could not be read as a rating")
                : CriterionValue.Of(rating);
        }

        /// <summary>
        /// Called only when insulation exists but its continuity is Unknown. It explains which of
        /// the two supports, a whole-length insulation statement or proof that the service passes
        /// right through, is missing.
        /// </summary>
        private static string WhyContinuityIsOpen(ModelSubject s) {
            // A missing service or insulation counts as not stated.
            var written = s.Service?.Insulation?.CoversTheWholeService ?? false;
            // No penetration counts as Indeterminate, which the check below treats the same as
            // False.
            var passes = s.Penetration?.PassesFullyThrough ?? Trilean.Indeterminate;
            // Neither support is present, so the message names both gaps.
            if (!written && passes != Trilean.True) {
                return "whether the insulation runs through the opening is not established: the model does not state that this service is insulated over its whole length - a separate insulation element can be cut back at the wall - and the geometry has not established that it passes right through the construction";
            }
            // When the insulation is stated as whole-length, only the geometry is named. Otherwise
            // the service does pass through, and only the insulation's own extent is named.
            return written
                ? "whether the insulation runs through the opening is not established: the model states this service is insulated over its whole length, but the geometry has not established that it passes right through the construction"
                : "whether the insulation runs through the opening is not established: the service passes right through the construction, but its insulation is a separate element with its own extent and can be cut back at the wall, so the model does not state that it is lagged over its whole length";
        }

        /// <summary>
        /// Three-valued presence test shared by both insulation presence paths.
        /// </summary>
        private static Trilean Presence(InsulationSpec? insulation) {
            // Null means no insulation was established, including the case where no service was
            // passed in.
            if (insulation is null) {
                // Both insulation presence paths rely on this Indeterminate.
                return Trilean.Indeterminate;       // nothing established
            }
            // An explicit None kind is the only way to state absence.
            if (insulation.Kind == InsulationKind.None) {
                // Absence is affirmative, not merely unknown.
                return Trilean.False;
            }
            // Any named kind other than Unknown counts as insulation being there.
            if (insulation.Kind != InsulationKind.Unknown) {
                // A known kind is enough, whatever the thickness or material name.
                return Trilean.True;
            }
            // An unknown kind still counts as present when a thickness or a material name was
            // recorded. For example, Unknown kind with a thickness gives True, and Unknown kind
            // with neither gives Indeterminate.
            return insulation.Thickness is null && string.IsNullOrWhiteSpace(insulation.MaterialName)
                ? Trilean.Indeterminate
                : Trilean.True;
        }

        /// <summary>
        /// Shared length reader: a null length becomes "&lt;what&gt; not established". Without a
        /// provenance the confidence defaults to Verified, as for the service dimension paths.
        /// </summary>
        private static CriterionValue Measure(Length? length, string what, ValueProvenance? provenance = null) {
            // The length is always reported in millimetres, whatever unit it was held in.
            return length is null
                ? CriterionValue.Missing($"{what} not established")
                : CriterionValue.Measure(length.Value.Millimetres, "mm", provenance?.Confidence ?? ParseConfidence.Verified);
        }

        /// <summary>
        /// A distance read from a proximity figure.
        /// <para>
        /// A measured distance is passed through with its note. A figure with no distance that is not an affirmative
        /// absence is not established; an affirmative absence means nothing is nearby and reads as an unbounded distance.
        /// </para>
        /// </summary>
        private static CriterionValue Proximity(ProximityFigure? figure, ParseConfidence confidence = ParseConfidence.Normalized) {
            // Arms are tested in order: null is not measured. A distance is measured, labelled
            // with "0.#" formatting plus any note, for example 250.04 gives "250 mm". No distance
            // without affirmative absence is open, using the note as the reason. Affirmative
            // absence becomes positive infinity, so any minimum-distance limit is met. Confidence
            // defaults to Normalized unless the caller passes one, as openingSeparation does.
            return figure switch {
                null => CriterionValue.Missing("not measured"),
                { Distance: { } d } => CriterionValue.Measure(d.Millimetres, "mm", confidence,
                    string.IsNullOrWhiteSpace(figure.Note)
                        ? $"{d.Millimetres.ToString("0.#", CultureInfo.InvariantCulture)} mm"
                        : $"{d.Millimetres.ToString("0.#", CultureInfo.InvariantCulture)} mm {figure.Note}"),
                { IsAbsent: false } => CriterionValue.Missing(string.IsNullOrWhiteSpace(figure.Note) ? "not established" : figure.Note!),
                _ => CriterionValue.Measure(double.PositiveInfinity, "mm", confidence,
                    string.IsNullOrWhiteSpace(figure.Note) ? "none nearby" : figure.Note!)
            };
        }
    }
}
