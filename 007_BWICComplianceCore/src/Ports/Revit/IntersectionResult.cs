using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// What measuring one service against one opening found. Anything that could not be measured is
    /// left unstated (null or Indeterminate) rather than guessed, and the diagnostic says why.
    /// </summary>
    public sealed class IntersectionResult
    {
        /// <param name="outcome">How the service and the opening relate.</param>
        /// <param name="intersectionVolumeCubicMillimetres">The volume the service shares with the opening, or null when not measured.</param>
        /// <param name="passesFullyThrough">Whether the service passes right through the host.</param>
        /// <param name="clearanceToOpeningEdge">The smallest clear distance from the service to the opening's edge, or null.</param>
        /// <param name="diagnostic">Why a figure is missing, or null when nothing went wrong.</param>
        /// <param name="withinOpening">Whether the service stays inside the opening where it crosses the host.</param>
        /// <param name="outsideOpeningCubicMillimetres">The volume of the service inside the host but outside the opening, or null.</param>
        /// <param name="clearance">The clear distance to each edge of the opening, in its own frame, or null.</param>
        /// <param name="serviceExtent">Where the service sits in the opening's plane, or null when it could not be located.</param>
        /// <param name="insulationPassesFullyThrough">Whether the service's insulation passes right through the host.</param>
        public IntersectionResult(
            IntersectionOutcome outcome,
            double? intersectionVolumeCubicMillimetres,
            Trilean passesFullyThrough,
            Length? clearanceToOpeningEdge,
            string? diagnostic,
            Trilean withinOpening = Trilean.Indeterminate,
            double? outsideOpeningCubicMillimetres = null,
            ClearanceProfile? clearance = null,
            PlanarExtent? serviceExtent = null,
            Trilean insulationPassesFullyThrough = Trilean.Indeterminate)
        {
            Outcome = outcome;
            IntersectionVolumeCubicMillimetres = intersectionVolumeCubicMillimetres;
            PassesFullyThrough = passesFullyThrough;
            ClearanceToOpeningEdge = clearanceToOpeningEdge;
            Diagnostic = string.IsNullOrWhiteSpace(diagnostic) ? null : diagnostic;
            WithinOpening = withinOpening;
            OutsideOpeningCubicMillimetres = outsideOpeningCubicMillimetres;
            Clearance = clearance;
            ServiceExtent = serviceExtent;
            InsulationPassesFullyThrough = insulationPassesFullyThrough;
        }

        public IntersectionOutcome Outcome { get; }

        public double? IntersectionVolumeCubicMillimetres { get; }

        public Trilean PassesFullyThrough { get; }

        public Length? ClearanceToOpeningEdge { get; }

        /// <summary>Why a figure is missing, or null.</summary>
        public string? Diagnostic { get; }

        public Trilean WithinOpening { get; }

        public double? OutsideOpeningCubicMillimetres { get; }

        /// <summary>The clear distance to each edge, measured over the bare service; insulation is taken off later.</summary>
        public ClearanceProfile? Clearance { get; }

        /// <summary>The service's extent in the opening's plane, measured over the bare service.</summary>
        public PlanarExtent? ServiceExtent { get; }

        public Trilean InsulationPassesFullyThrough { get; }
    }
}
