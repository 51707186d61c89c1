using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// One material name read off one element: a layer of a host, or a material of a service,
    /// with where it was found.
    /// </summary>
    /// <remarks>
    /// An element that carries no material name at all is one observation with an empty name, so it
    /// is still counted.
    /// </remarks>
    public sealed class MaterialObservation
    {
        public MaterialObservation(
            string? materialName,
            MaterialSide side,
            string? sourceName,
            string? categoryName,
            HostKind hostKind,
            ServiceType serviceType,
            string? typeName,
            long elementId,
            bool isLink)
        {
            // Nulls become empty strings, and the name is trimmed, so the survey groups what a
            // reader would call the same name.
            MaterialName = (materialName ?? string.Empty).Trim();
            Side = side;
            SourceName = sourceName ?? string.Empty;
            CategoryName = categoryName ?? string.Empty;
            HostKind = hostKind;
            ServiceType = serviceType;
            TypeName = typeName ?? string.Empty;
            ElementId = elementId;
            IsLink = isLink;
        }

        /// <summary>The name as the model spells it; empty when the element carries none.</summary>
        public string MaterialName { get; }

        public MaterialSide Side { get; }

        /// <summary>The model the element is in, by its display name.</summary>
        public string SourceName { get; }

        /// <summary>The element's category: the built-in name for a service, the display name for a host.</summary>
        public string CategoryName { get; }

        /// <summary>What kind of host the element is; not meaningful for a service.</summary>
        public HostKind HostKind { get; }

        /// <summary>What kind of service the element is, when the reader knew; Unknown otherwise.</summary>
        public ServiceType ServiceType { get; }

        /// <summary>The element's type name.</summary>
        public string TypeName { get; }

        /// <summary>The element's id in its own model.</summary>
        public long ElementId { get; }

        /// <summary>True when the element is in a linked model.</summary>
        public bool IsLink { get; }
    }
}
