using System;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// One service tested against one opening, and what the geometry found: how they meet, whether
    /// the service passes right through and stays inside the opening, and why a figure is missing
    /// where one is.
    /// </summary>
    public sealed class Penetration {
        /// <summary>Creates the penetration.</summary>
        /// <param name="openingId">The unique id of the opening.</param>
        /// <param name="service">The service tested.</param>
        /// <param name="outcome">How the service meets the opening.</param>
        /// <param name="intersectionVolumeCubicMillimetres">The volume shared with the opening, or null when not measured.</param>
        /// <param name="passesFullyThrough">Whether the service passes right through the host.</param>
        /// <param name="clearanceToOpeningEdge">The smallest clear distance to the opening's edge, or null.</param>
        /// <param name="diagnostic">Why a figure is missing, or null.</param>
        /// <param name="withinOpening">Whether the service stays inside the opening where it crosses the host.</param>
        /// <param name="outsideOpeningCubicMillimetres">The volume inside the host but outside the opening, or null.</param>
        /// <exception cref="ArgumentNullException"><paramref name="service"/> is null.</exception>
        public Penetration(
            string? openingId,
            PenetratingService service,
            IntersectionOutcome outcome,
            double? intersectionVolumeCubicMillimetres,
            Trilean passesFullyThrough,
            Length? clearanceToOpeningEdge,
            string? diagnostic,
            Trilean withinOpening,
            double? outsideOpeningCubicMillimetres = null) {
            OpeningId = openingId ?? string.Empty;
            Service = service ?? throw new ArgumentNullException(nameof(service));
            Outcome = outcome;
            IntersectionVolumeCubicMillimetres = intersectionVolumeCubicMillimetres;
            PassesFullyThrough = passesFullyThrough;
            ClearanceToOpeningEdge = clearanceToOpeningEdge;
            Diagnostic = string.IsNullOrWhiteSpace(diagnostic) ? null : diagnostic;
            WithinOpening = withinOpening;
            OutsideOpeningCubicMillimetres = outsideOpeningCubicMillimetres;
        }

        /// <summary>The unique id of the opening.</summary>
        public string OpeningId { get; }

        /// <summary>The service tested.</summary>
        public PenetratingService Service { get; }

        /// <summary>How the service meets the opening.</summary>
        public IntersectionOutcome Outcome { get; }

        /// <summary>The volume the service shares with the opening, or null when not measured.</summary>
        public double? IntersectionVolumeCubicMillimetres { get; }

        /// <summary>Whether the service passes right through the host.</summary>
        public Trilean PassesFullyThrough { get; }

        /// <summary>The smallest clear distance from the service to the opening's edge, or null.</summary>
        public Length? ClearanceToOpeningEdge { get; }

        /// <summary>Why a figure is missing, or null when nothing went wrong.</summary>
        public string? Diagnostic { get; }

        /// <summary>Whether the service stays inside the opening where it crosses the host.</summary>
        public Trilean WithinOpening { get; }

        /// <summary>The volume of the service inside the host but outside the opening, or null.</summary>
        public double? OutsideOpeningCubicMillimetres { get; }

        /// <summary>
        /// True unless the geometry established that the service is not in the opening. A
        /// bounding-box hit and a failed test both count: dropping them would read an opening as
        /// empty on missing data, so they are kept and reported as unproven instead.
        /// </summary>
        public bool OccupiesOpening => Outcome != IntersectionOutcome.NoIntersection;
    }
}
