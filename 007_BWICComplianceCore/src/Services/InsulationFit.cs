using System.Globalization;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Decides from measured dimensions whether an insulated service passes through the opening, or whether
    /// its insulation stops at the opening's edge.
    ///
    /// Where neither the measurements nor the modelling say anything, the profile is left exactly as it was.
    /// </summary>
    public static class InsulationFit
    {
        /// <summary>
        /// Settles an insulation profile whose continuity is still unknown. The lagging's own measured body
        /// is used first. Otherwise the insulated size of the service is compared with the opening: a service
        /// that fits, is insulated over its whole length and passes fully through is stated as continuously
        /// insulated through the opening, and one that does not fit is stated as interrupted at the opening.
        /// </summary>
        public static InsulationSpec Establish(
            BwicOpening opening,
            ServiceFormFactor formFactor,
            Length? outerDiameter, Length? width, Length? height,
            InsulationSpec insulation,
            Trilean passesFullyThrough = Trilean.Indeterminate,
            Trilean insulationPassesFullyThrough = Trilean.Indeterminate)
        {
            // A null opening or insulation hands back the insulation unchanged, so a null
            // insulation comes back as null.
            if (opening == null || insulation == null) return insulation;
            if (insulation.Kind == InsulationKind.None) return insulation;

            // A record that has already stated something keeps its own statement.
            if (insulation.Continuity != InsulationContinuity.Unknown) return insulation;

            // Where the lagging's own body was measured, that measurement decides.
            InsulationSpec fromBody = FromTheLaggingsOwnBody(insulation, passesFullyThrough, insulationPassesFullyThrough);
            // A measured body overrides the dimensional check below, even where the lagging would
            // fit the opening or would not.
            if (fromBody != null) return fromBody;

            // No thickness, nothing to work with.
            if (!insulation.Thickness.HasValue) return insulation;
            double thickness = insulation.Thickness.Value.Millimetres;
            // A zero or negative thickness is treated as no thickness at all: the profile is left
            // unknown rather than judged as bare.
            if (thickness <= 0.0) return insulation;

            // The lagging adds to both sides of each dimension; a 100 mm pipe with 25 mm of
            // lagging measures 150 mm insulated.
            double added = 2.0 * thickness;   // one lagging on each side

            if (!TryService(formFactor, outerDiameter, width, height, added,
                            out double first, out double second, out string serviceDescription))
                return insulation;

            if (!TryOpening(opening, out double openingFirst, out double openingSecond, out string openingDescription))
                return insulation;

            // A service that fits is stated continuous only on the further conditions inside this
            // branch; otherwise the profile stays unknown, never interrupted.
            if (Fits(first, second, openingFirst, openingSecond))
            {
                // Only when the whole service is insulated and it really was measured running through.
                if (!insulation.CoversTheWholeService || passesFullyThrough != Trilean.True) return insulation;
                // The final flag is true here because the whole-service condition was just
                // checked; the interrupted case below passes false.
                return new InsulationSpec(insulation.Kind, insulation.MaterialName, insulation.Thickness,
                    InsulationContinuity.ContinuousThroughOpening,
                    ValueProvenance.MeasuredFromGeometry(
                        "insulation continuity",
                        "The model states this service is insulated over its whole length - a fabrication part "
                      + "carries its insulation as a thickness on the part, so there is no part of it that is "
                      + "not lagged - and the geometry established that the part passes right through the "
                      + "construction. Its " + Millimetres(thickness) + " of insulation therefore passes through "
                      + "the opening with it, and it measures " + serviceDescription + " in a " + openingDescription
                      + " opening."),
                    true);
            }

            // Wider than the opening: stated from geometry rather than as a measurement.
            return new InsulationSpec(insulation.Kind, insulation.MaterialName, insulation.Thickness,
                InsulationContinuity.InterruptedAtOpening,
                ValueProvenance.FromGeometry(
                    "insulation continuity",
                    "The insulated service measures " + serviceDescription + " over " + Millimetres(thickness)
                  + " of insulation, and the opening is " + openingDescription + ". The insulation cannot be "
                  + "passing through the opening, so the seal is formed against the bare service. That is a "
                  + "different arrangement from a continuously insulated one and needs a tested system "
                  + "documented for it."),
                false);
        }

        /// <summary>
        /// Where the insulation is modelled as its own element and its body was measured.
        ///
        /// When the service passes fully through, the lagging is continuous if its body passes through too,
        /// and interrupted at the opening if it does not. Anything else is left to the dimensional check.
        /// </summary>
        static InsulationSpec FromTheLaggingsOwnBody(
            InsulationSpec insulation,
            Trilean passesFullyThrough,
            Trilean insulationPassesFullyThrough)
        {
            // Both must be True; an Indeterminate on either side falls through to the dimensional
            // check.
            if (passesFullyThrough == Trilean.True && insulationPassesFullyThrough == Trilean.True)
            {
                return new InsulationSpec(insulation.Kind, insulation.MaterialName, insulation.Thickness,
                    InsulationContinuity.ContinuousThroughOpening,
                    ValueProvenance.MeasuredFromGeometry(
                        "insulation continuity",
                        "The insulation is modelled as its own element, and its body was measured passing "
                      + "right through the construction, as the service inside it does. The lagging is "
                      + "therefore continuous through the opening: this is measured from the insulation "
                      + "itself, not inferred from the fact that it would fit."),
                    insulation.CoversTheWholeService);
            }

            // The lagging's measured False only counts when the service itself was measured
            // through, so a short service never reads as interrupted here.
            if (passesFullyThrough == Trilean.True && insulationPassesFullyThrough == Trilean.False)
            {
                return new InsulationSpec(insulation.Kind, insulation.MaterialName, insulation.Thickness,
                    InsulationContinuity.InterruptedAtOpening,
                    ValueProvenance.MeasuredFromGeometry(
                        "insulation continuity",
                        "The service was measured passing right through the construction and its insulation "
                      + "was not: the lagging stops short of crossing it. The seal is therefore formed "
                      + "against the bare service, which is a different arrangement from a continuously "
                      + "insulated one and needs a tested system documented for it."),
                    insulation.CoversTheWholeService);
            }

            // Null tells the caller that the body measurement settled nothing.
            return null;
        }

        static bool TryService(ServiceFormFactor formFactor, Length? outerDiameter,
                               Length? width, Length? height, double added,
                               out double first, out double second, out string description)
        {
            first = second = 0.0;
            description = string.Empty;

            // A circular service without a diameter still falls back to width and height when both
            // are present.
            if (formFactor == ServiceFormFactor.Circular && outerDiameter.HasValue)
            {
                first = outerDiameter.Value.Millimetres + added;
                second = first;
                description = Millimetres(first) + " across";
                return true;
            }

            if (width.HasValue && height.HasValue)
            {
                first = width.Value.Millimetres + added;
                second = height.Value.Millimetres + added;
                description = Millimetres(first) + " by " + Millimetres(second);
                return true;
            }

            // Without usable dimensions the caller leaves the profile unknown.
            return false;
        }

        static bool TryOpening(BwicOpening opening, out double first, out double second, out string description)
        {
            first = second = 0.0;
            description = string.Empty;

            // The opening follows the same fallback as the service: a circular shape without a
            // diameter uses width and height.
            if (opening.Shape == OpeningShape.Circular && opening.Diameter.HasValue)
            {
                first = opening.Diameter.Value.Millimetres;
                second = first;
                description = Millimetres(first) + " across";
                return true;
            }

            if (opening.Width.HasValue && opening.Height.HasValue)
            {
                first = opening.Width.Value.Millimetres;
                second = opening.Height.Value.Millimetres;
                description = Millimetres(first) + " by " + Millimetres(second);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Either orientation is accepted, so 300 by 100 fits a 120 by 310 opening turned through a
        /// right angle.
        /// </summary>
        static bool Fits(double first, double second, double openingFirst, double openingSecond)
        {
            return (first <= openingFirst && second <= openingSecond)
                || (first <= openingSecond && second <= openingFirst);
        }

        /// <summary>
        /// Invariant culture with "0.#" gives 150 mm or 37.5 mm, at most one decimal and no locale
        /// separator.
        /// </summary>
        static string Millimetres(double value) => value.ToString("0.#", CultureInfo.InvariantCulture) + " mm";
    }
}
