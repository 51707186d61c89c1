using System.Collections.Generic;

namespace BWICCompliance.Core.Ports.Data
{
    /// <summary>
    /// A saved set of material answers. Serialised as it is, so its property names are the file
    /// format.
    /// </summary>
    public sealed class MaterialSelectionFile
    {
        /// <summary>One entry per material name answered, hosts and services alike.</summary>
        public List<MaterialSelectionEntry> Entries { get; set; } = new List<MaterialSelectionEntry>();
    }
}
