using System;
using System.Globalization;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Collar clearance from an opening and a service.
    /// </summary>
    public static class ClearanceCalculator
    {
        /// <summary>
        /// Measures the clearance between an opening and a service on each side, from the extents of
        /// both.
        /// </summary>
        /// <remarks>
        /// <code>
        /// Minimum.Width  = serviceMinWidth  − openingMinWidth
        /// Maximum.Width  = openingMaxWidth  − serviceMaxWidth
        /// Minimum.Height = serviceMinHeight − openingMinHeight
        /// Maximum.Height = openingMaxHeight − serviceMaxHeight
        /// </code>
        /// </remarks>
        public static ClearanceProfile Measure(
            double openingMinWidth,
            double openingMaxWidth,
            double openingMinHeight,
            double openingMaxHeight,
            double serviceMinWidth,
            double serviceMaxWidth,
            double serviceMinHeight,
            double serviceMaxHeight,
            ValueProvenance provenance = null)
        {
            // A positive value is clearance inside the opening and a negative one is overlap. For
            // example, an opening spanning 0–300 with a service spanning 50–200 gives 50 on the
            // minimum side and 100 on the maximum side.
            return new ClearanceProfile(
                Length.FromMillimetres(serviceMinWidth - openingMinWidth),
                Length.FromMillimetres(openingMaxWidth - serviceMaxWidth),
                Length.FromMillimetres(serviceMinHeight - openingMinHeight),
                Length.FromMillimetres(openingMaxHeight - serviceMaxHeight),
                provenance);
        }

        /// <summary>
        /// A centred assumption is symmetric on purpose: with neither end's position known, any other
        /// assumption would manufacture an offset the model never measured.
        /// </summary>
        public static ClearanceProfile Centred(
            double openingWidth,
            double openingHeight,
            double serviceWidth,
            double serviceHeight,
            string premise = null)
        {
            // For example, a 300 mm opening with a 200 mm service gives 50 mm on each side. A
            // service larger than the opening gives negative, uncontained values.
            var horizontal = (openingWidth - serviceWidth) / 2.0;
            var vertical = (openingHeight - serviceHeight) / 2.0;
            return new ClearanceProfile(
                Length.FromMillimetres(horizontal),
                Length.FromMillimetres(horizontal),
                Length.FromMillimetres(vertical),
                Length.FromMillimetres(vertical),
                // Centred, so the premise is the same on every side: there is no tightest edge yet.
                ValueProvenance.FromGeometry(
                    "minimum clearance",
                    "Calculated from the opening and service sizes assuming the service is centred, " +
                    "because its position within the opening could not be measured. A service that is " +
                    "not centred has less clearance on one side than this." +
                    (string.IsNullOrEmpty(premise) ? string.Empty : " " + premise)));
        }

        /// <summary>
        /// The fault a clearance is evidence of, or null where the connection holds.
        /// </summary>
        /// <remarks>
        /// Containment is a property of the geometry (<see cref="ClearanceProfile.IsContained"/>) and
        /// is never decided by the rule's wording.
        /// </remarks>
        public static string Fault(ClearanceProfile profile, double? requiredMillimetres)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            // Containment is tested before the clearance requirement, so a service that crosses an
            // edge always reports the crossing, even when no clearance is required.
            if (!profile.IsContained)
            {
                return "Service not fully contained: the service crosses the " + profile.TightestSide +
                    " edge of the opening by " + Math.Abs(profile.Minimum.Millimetres).ToString("0.#", Culture) +
                    " mm, so part of it passes through the construction with no opening around it.";
            }

            // Containment and clearance are distinct facts (REQ-276): a fully-contained service whose
            // clearance falls short is an insufficient-clearance fault, not a clash.
            if (requiredMillimetres.HasValue
                && profile.Minimum.Millimetres < requiredMillimetres.Value)
            {
                return "Insufficient minimum clearance: " +
                    profile.Minimum.Millimetres.ToString("0.#", Culture) + " mm at the " +
                    profile.TightestSide + " edge, against a documented " +
                    requiredMillimetres.Value.ToString("0.#", Culture) + " mm.";
            }

            return null;
        }

        /// <summary>
        /// The invariant culture keeps the decimal point in fault text the same on every machine.
        /// </summary>
        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;
    }
}
