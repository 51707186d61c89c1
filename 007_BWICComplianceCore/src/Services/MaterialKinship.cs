using System.Collections.Generic;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Whether two finish claims can ever both be true.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A claim at one level of generality opposite a claim at another — "steel" against
    /// "stainless steel" — is not a contradiction; only two claims of genuinely different kinds
    /// are. An unknown material on either side is silence, not a claim.
    /// </para>
    /// <para>
    /// The map is a relation between materials, worked out here rather than restated in data.
    /// </para>
    /// </remarks>
    public static class MaterialKinship
    {
        /// <summary>Each specific material mapped to the broader material it is a kind of.</summary>
        private static readonly Dictionary<ServiceMaterial, ServiceMaterial> Broader =
            new Dictionary<ServiceMaterial, ServiceMaterial>
            {
                {ServiceMaterial.StainlessSteel, ServiceMaterial.Steel},
                {ServiceMaterial.GalvanisedSteel, ServiceMaterial.Steel},
                {ServiceMaterial.MildCarbonSteel, ServiceMaterial.Steel},
                {ServiceMaterial.UPvc, ServiceMaterial.Pvc},
                {ServiceMaterial.CPvc, ServiceMaterial.Pvc},
                {ServiceMaterial.Pvc, ServiceMaterial.GenericPlastic},
                {ServiceMaterial.Pe, ServiceMaterial.GenericPlastic},
                {ServiceMaterial.Hdpe, ServiceMaterial.Pe},
                {ServiceMaterial.Pex, ServiceMaterial.Pe},
                {ServiceMaterial.Pp, ServiceMaterial.GenericPlastic},
                {ServiceMaterial.Abs, ServiceMaterial.GenericPlastic},
                {ServiceMaterial.Pvdf, ServiceMaterial.GenericPlastic},
                {ServiceMaterial.Polybutylene, ServiceMaterial.GenericPlastic},
                {ServiceMaterial.FlexiblePlastic, ServiceMaterial.GenericPlastic}
            };

        /// <summary>
        /// True when it is <em>possible</em> that both claims are true. Unknown on either side — or
        /// the same material twice — is possible on its face; only a real kind of difference is
        /// impossible. So a genuine stainless mismatch and a galvanised-against-plastic one are both
        /// still caught.
        /// </summary>
        /// <remarks>
        /// Composed by <b>implication in both directions</b>: either claim may be the more
        /// specific one, so each is tested as a kind of the other.
        /// </remarks>
        public static bool CanBothBeTrue(ServiceMaterial one, ServiceMaterial other)
        {
            // Checked before Unknown, so Unknown against Unknown is also possible.
            if (one == other) return true;          // the same claim twice cannot be contradictory
            // Unknown carries no claim, so it can sit beside anything.
            if (one == ServiceMaterial.Unknown || other == ServiceMaterial.Unknown) return true; // silence is not a claim

            // Both directions, because either argument may be the specific one. StainlessSteel
            // with Steel is possible either way round. StainlessSteel with GalvanisedSteel is not,
            // since neither is reached by climbing from the other. UPvc reaches GenericPlastic
            // through Pvc.
            return IsAKindOf(one, other) || IsAKindOf(other, one);
        }

        /// <summary>True when <paramref name="specific"/> is a more specific kind of <paramref name="broad"/>.</summary>
        /// <remarks>The chain always reaches a root, so the walk cannot loop; the depth bound only makes that auditable.</remarks>
        public static bool IsAKindOf(ServiceMaterial specific, ServiceMaterial broad)
        {
            // The walk starts at the parent, so a material is never a kind of itself here. Equal
            // materials are handled in CanBothBeTrue.
            var at = specific;
            for (var depth = 0; depth < 8; depth++) // no chain is anywhere near this long
            {
                // A material with no entry is a root (Steel, GenericPlastic, or any unmapped
                // value). Reaching one without meeting broad means no kinship.
                if (!Broader.TryGetValue(at, out var parent)) return false;
                if (parent == broad) return true;
                at = parent;
            }
            // Reached only if a chain runs past the bound. The longest chain in the map is two
            // steps (for example Hdpe to Pe to GenericPlastic).
            return false;
        }
    }
}
