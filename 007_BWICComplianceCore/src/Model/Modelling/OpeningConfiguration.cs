using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// Everything the scan established about one opening: the opening and its host, every service
    /// tested against it, and the figures derived from them - annular gap, fill, clearance,
    /// separations and proximity - each with how it was obtained or why it could not be.
    /// </summary>
    /// <remarks>
    /// Immutable: the steps that run after assembly (opening separation, proximity, the note on a
    /// blank opening) each return a changed copy.
    /// </remarks>
    public sealed class OpeningConfiguration {
        /// <summary>Creates the configuration.</summary>
        /// <param name="opening">The opening.</param>
        /// <param name="host">The construction it is assessed against, or null when none was found.</param>
        /// <param name="penetrations">Every service tested against it; null reads as none.</param>
        /// <param name="estimatedAnnularGapMinimum">The smallest annular gap, or null.</param>
        /// <param name="estimatedAnnularGapMaximum">The largest annular gap, or null.</param>
        /// <param name="percentageFill">The fraction of the opening the services fill (0 to 1), or null.</param>
        /// <param name="annularGapProvenance">How the gap and fill were obtained; null reads as unknown.</param>
        /// <param name="clearance">The tightest clear distance to each edge, or null.</param>
        /// <param name="separation">The smallest distance between services, or null.</param>
        /// <param name="separationProvenance">How the separation was obtained; null reads as unknown.</param>
        /// <param name="hostGaps">Gaps measured in the host around the opening, or null when none were.</param>
        /// <param name="hostGapProvenance">How the host gaps were obtained; null reads as unknown.</param>
        /// <param name="cappingProgression">How a cap on the opening steps with its size, or null.</param>
        /// <param name="fillNote">Why the fill could not be established, or null.</param>
        /// <param name="clearanceNote">Why the clearance could not be established, or null.</param>
        /// <param name="alsoCrossed">Other constructions the opening passes through; null reads as none.</param>
        /// <exception cref="ArgumentNullException"><paramref name="opening"/> is null.</exception>
        public OpeningConfiguration(
            BwicOpening opening,
            HostConstruction? host,
            IReadOnlyList<Penetration>? penetrations,
            Length? estimatedAnnularGapMinimum,
            Length? estimatedAnnularGapMaximum,
            double? percentageFill,
            ValueProvenance? annularGapProvenance,
            ClearanceProfile? clearance,
            Length? separation,
            ValueProvenance? separationProvenance,
            IReadOnlyList<Length>? hostGaps,
            ValueProvenance? hostGapProvenance,
            string? cappingProgression,
            string? fillNote,
            string? clearanceNote,
            IReadOnlyList<HostConstruction>? alsoCrossed = null) {
            Opening = opening ?? throw new ArgumentNullException(nameof(opening));
            Host = host;
            Penetrations = penetrations ?? Array.Empty<Penetration>();
            AnnularGapMin = estimatedAnnularGapMinimum;
            AnnularGapMax = estimatedAnnularGapMaximum;
            PercentageFill = percentageFill;
            GapProvenance = annularGapProvenance ?? ValueProvenance.Unknown;
            Clearance = clearance;
            ServiceSeparation = separation;
            SeparationProvenance = separationProvenance ?? ValueProvenance.Unknown;
            HostGaps = hostGaps ?? Array.Empty<Length>();
            HostGapProvenance = hostGapProvenance ?? ValueProvenance.Unknown;
            CappingProgression = cappingProgression;
            FillNote = fillNote;
            ClearanceNote = clearanceNote;
            AlsoCrossed = alsoCrossed ?? Array.Empty<HostConstruction>();
            Proximity = NotMeasured;
            OpeningSeparationProvenance = ValueProvenance.Unknown;

            var occupying = new List<Penetration>(Penetrations.Count);
            foreach (Penetration penetration in Penetrations) {
                if (penetration != null && penetration.OccupiesOpening) {
                    occupying.Add(penetration);
                }
            }
            OccupyingPenetrations = occupying;
        }

        /// <summary>A copy with the same figures, for the With methods to change one thing on.</summary>
        private OpeningConfiguration(OpeningConfiguration source) {
            Opening = source.Opening;
            Host = source.Host;
            Penetrations = source.Penetrations;
            OccupyingPenetrations = source.OccupyingPenetrations;
            AnnularGapMin = source.AnnularGapMin;
            AnnularGapMax = source.AnnularGapMax;
            PercentageFill = source.PercentageFill;
            GapProvenance = source.GapProvenance;
            Clearance = source.Clearance;
            ServiceSeparation = source.ServiceSeparation;
            SeparationProvenance = source.SeparationProvenance;
            HostGaps = source.HostGaps;
            HostGapProvenance = source.HostGapProvenance;
            CappingProgression = source.CappingProgression;
            FillNote = source.FillNote;
            ClearanceNote = source.ClearanceNote;
            AlsoCrossed = source.AlsoCrossed;
            Proximity = source.Proximity;
            OpeningSeparation = source.OpeningSeparation;
            OpeningSeparationProvenance = source.OpeningSeparationProvenance;
            UnsearchedNote = source.UnsearchedNote;
        }

        /// <summary>The opening.</summary>
        public BwicOpening Opening { get; }

        /// <summary>The construction the opening is assessed against, or null when none was found.</summary>
        public HostConstruction? Host { get; }

        /// <summary>Other constructions the opening passes through, listed beside the host and not assessed.</summary>
        public IReadOnlyList<HostConstruction> AlsoCrossed { get; }

        /// <summary>Every service tested against the opening, including those found not to be in it.</summary>
        public IReadOnlyList<Penetration> Penetrations { get; }

        /// <summary>The penetrations that occupy the opening, in the order tested.</summary>
        public IReadOnlyList<Penetration> OccupyingPenetrations { get; }

        /// <summary>The smallest annular gap, or null where there is no single annulus to state.</summary>
        public Length? AnnularGapMin { get; }

        /// <summary>The largest annular gap, or null where there is no single annulus to state.</summary>
        public Length? AnnularGapMax { get; }

        /// <summary>The fraction of the opening's area the services fill (0 to 1), or null.</summary>
        public double? PercentageFill { get; }

        /// <summary>How the annular gap and the fill were obtained, or why they could not be.</summary>
        public ValueProvenance GapProvenance { get; }

        /// <summary>Why the fill could not be established, or null.</summary>
        public string? FillNote { get; }

        /// <summary>The tightest clear distance to each edge across the services, or null.</summary>
        public ClearanceProfile? Clearance { get; }

        /// <summary>Why the clearance could not be established, or null.</summary>
        public string? ClearanceNote { get; }

        /// <summary>The smallest clear distance between any two services in the opening, or null.</summary>
        public Length? ServiceSeparation { get; }

        /// <summary>How the service separation was obtained, or why it could not be.</summary>
        public ValueProvenance SeparationProvenance { get; }

        /// <summary>Gaps measured in the host around the opening; empty when none were.</summary>
        public IReadOnlyList<Length> HostGaps { get; }

        /// <summary>How the host gaps were obtained.</summary>
        public ValueProvenance HostGapProvenance { get; }

        /// <summary>How a cap on the opening steps with its size, or null.</summary>
        public string? CappingProgression { get; }

        /// <summary>The distances to the free edge, the nearest door or window and the slab; figures not measured are null.</summary>
        public Proximity Proximity { get; private set; }

        /// <summary>The distance to the nearest other opening in the same host, or null when not measured.</summary>
        public ProximityFigure? OpeningSeparation { get; private set; }

        /// <summary>How the opening separation was obtained.</summary>
        public ValueProvenance OpeningSeparationProvenance { get; private set; }

        /// <summary>What lies in a blank opening that the scan does not search, or null.</summary>
        public string? UnsearchedNote { get; private set; }

        /// <summary>
        /// The number of services in the opening, counted by the service grouping: penetrations of
        /// one run count once, and one the engine could not resolve to a service counts alone.
        /// </summary>
        public int ServiceCount => ServiceGrouping.Count(OccupyingPenetrations);

        /// <summary>The number of those services that the geometry confirmed in the opening.</summary>
        public int ConfirmedServiceCount => ServiceGrouping.Count(OccupyingPenetrations, IsConfirmed);

        /// <summary>True when nothing occupies the opening.</summary>
        public bool IsBlank => OccupyingPenetrations.Count == 0;

        /// <summary>True when the opening carries more than one service.</summary>
        public bool IsMultiService => ServiceCount > 1;

        /// <summary>
        /// True when a person has to look at the opening before it is relied on: its host was a
        /// guess, the host's fire rating could not be read, a service in it is unproven or has no
        /// established material, or something the scan does not search lies in it.
        /// </summary>
        public bool NeedsReview {
            get {
                if (Host != null) {
                    if (!Host.IsConfident) {
                        return true;
                    }
                    // A host that states it is not rated has said so; only one whose rating could
                    // not be read needs a person.
                    if (!Host.HasUsableFireRating && !Host.StatesNoFireRating) {
                        return true;
                    }
                }
                foreach (Penetration penetration in OccupyingPenetrations) {
                    if (penetration.Outcome == IntersectionOutcome.BoundingBoxOnly
                        || penetration.Outcome == IntersectionOutcome.GeometryFailed
                        || !penetration.Service.Classification.IsMaterialEstablished) {
                        return true;
                    }
                }
                return !string.IsNullOrWhiteSpace(UnsearchedNote);
            }
        }

        /// <summary>A copy with the distance to the nearest other opening and how it was obtained.</summary>
        public OpeningConfiguration WithOpeningSeparation(ProximityFigure? figure, ValueProvenance? provenance) {
            return new OpeningConfiguration(this) {
                OpeningSeparation = figure,
                OpeningSeparationProvenance = provenance ?? ValueProvenance.Unknown
            };
        }

        /// <summary>A copy with the measured proximity; null reads as not measured.</summary>
        public OpeningConfiguration WithProximity(Proximity? proximity) {
            return new OpeningConfiguration(this) { Proximity = proximity ?? NotMeasured };
        }

        /// <summary>A copy carrying what lies in the opening that the scan does not search.</summary>
        public OpeningConfiguration WithUnsearchedNote(string? note) {
            return new OpeningConfiguration(this) { UnsearchedNote = string.IsNullOrWhiteSpace(note) ? null : note };
        }

        private static bool IsConfirmed(Penetration penetration) {
            return penetration.Outcome == IntersectionOutcome.ConfirmedThrough
                || penetration.Outcome == IntersectionOutcome.ConfirmedPartial;
        }

        private static readonly Proximity NotMeasured = new Proximity(null, null, null);
    }
}
