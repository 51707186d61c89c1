using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Ports.Data
{
    /// <summary>
    /// One answer in a saved material selection: what a material name means on one side of an
    /// opening. Matched back by name and side, so it applies to any model that uses the name.
    /// </summary>
    public sealed class MaterialSelectionEntry
    {
        /// <summary>The material name as the model spells it.</summary>
        public string MaterialName { get; set; } = string.Empty;

        /// <summary>Whether the name was seen on a host construction or on a service.</summary>
        public MaterialSide Side { get; set; }

        /// <summary>The construction a host name stands for; read only for a host.</summary>
        public HostMaterialFamily Construction { get; set; }

        /// <summary>The material a service name stands for; read only for a service.</summary>
        public ServiceMaterial Material { get; set; }

        /// <summary>True when the name on a service is not what the service is made of (a finish, a gasket).</summary>
        public bool NotTheServiceMaterial { get; set; }
    }
}
