using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// What somebody said a material name means: a host's construction, a service's material, or
    /// that the name is not what the service is made of.
    /// </summary>
    public sealed class MaterialAnswer
    {
        public MaterialAnswer(
            string? materialName,
            MaterialSide side,
            HostMaterialFamily construction,
            ServiceMaterial material,
            bool notTheServiceMaterial)
        {
            MaterialName = (materialName ?? string.Empty).Trim();
            Side = side;
            Construction = construction;
            Material = material;
            NotTheServiceMaterial = notTheServiceMaterial;
        }

        /// <summary>The name the answer is for, as the model spells it.</summary>
        public string MaterialName { get; }

        public MaterialSide Side { get; }

        /// <summary>A host's construction; Unknown when none was chosen.</summary>
        public HostMaterialFamily Construction { get; }

        /// <summary>A service's material; Unknown when none was chosen.</summary>
        public ServiceMaterial Material { get; }

        /// <summary>True when the name was ruled out as a service's material.</summary>
        public bool NotTheServiceMaterial { get; }

        /// <summary>
        /// Whether the answer says anything: a named host with a construction, or a named service
        /// with a material or ruled out.
        /// </summary>
        public bool IsAnswered
        {
            get
            {
                if (MaterialName.Length == 0)
                {
                    return false;
                }

                return Side == MaterialSide.Host
                    ? Construction != HostMaterialFamily.Unknown
                    : NotTheServiceMaterial || Material != ServiceMaterial.Unknown;
            }
        }
    }
}
