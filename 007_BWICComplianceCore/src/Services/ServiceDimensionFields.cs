using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Decides whether each dimension of a user-stated service shows as an editable field.
    ///
    /// The two answers, in order of precedence:
    ///
    ///   1. Shape first. A circular service has a diameter and no width or height; a rectangular one
    ///      has width and height and no diameter. A service of unknown shape shows every field, because
    ///      an empty set of values contains no shape to decide from.
    ///
    ///   2. Anything already stated stays visible even when the shape does not accommodate it.
    ///      Someone whose duct is 100 x 80 needs to be able to CHANGE that, however the form sets up:
    ///      the prefilled value is a proposal, not a constraint.
    /// </summary>
    public static class ServiceDimensionFields
    {
        public static bool ShowsDiameter(ServiceFormFactor shape, bool alreadyStated)
        {
            // An unknown shape is not Rectangular, so it shows the diameter field.
            return shape != ServiceFormFactor.Rectangular || alreadyStated;
        }

        public static bool ShowsWidthAndHeight(ServiceFormFactor shape, bool alreadyStated)
        {
            // Likewise an unknown shape is not Circular, so width and height show too.
            return shape != ServiceFormFactor.Circular || alreadyStated;
        }
    }
}
