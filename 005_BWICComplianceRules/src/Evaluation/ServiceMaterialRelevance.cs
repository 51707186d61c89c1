using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Rules.Evaluation
{
    /// <summary>
    /// Which kinds of service are firestopped according to their material, so a criterion on the
    /// material can be made to apply only where the material is what a tested system documents.
    /// </summary>
    public static class ServiceMaterialRelevance
    {
        /// <summary>
        /// Whether the material of a service of this type decides its firestopping.
        /// <para>
        /// Pipes, ducts, conduit, trunking and cable tray are documented per material, because a
        /// plastic one melts away where a metal one conducts heat. Cables, busbars and dampers are
        /// tested as products in their own right, and a blank opening carries no service. An unknown
        /// type, or an MEP element of no more definite type, leaves the question open.
        /// </para>
        /// </summary>
        public static MaterialRelevance Of(ServiceType type)
        {
            switch (type)
            {
                case ServiceType.Pipe:
                case ServiceType.Duct:
                case ServiceType.Conduit:
                case ServiceType.Trunking:
                case ServiceType.CableTray:
                    return MaterialRelevance.Yes;

                case ServiceType.Cable:
                case ServiceType.Busbar:
                case ServiceType.Damper:
                case ServiceType.Blank:
                    return MaterialRelevance.No;

                // Unknown, GenericMep and any type added later: no answer rather than a guess.
                default:
                    return MaterialRelevance.Unknown;
            }
        }
    }
}
