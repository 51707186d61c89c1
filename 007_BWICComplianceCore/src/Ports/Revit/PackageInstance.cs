using System;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// One opening as the model holds it now, with what its package parameter says.
    /// </summary>
    public sealed class PackageInstance
    {
        public PackageInstance(ElementRef reference, string familyName, string? current, string typeName)
        {
            Ref = reference ?? throw new ArgumentNullException(nameof(reference));
            FamilyName = familyName ?? string.Empty;
            Current = current;
            TypeName = typeName ?? string.Empty;
        }

        /// <summary>The opening, as the model identifies it now.</summary>
        public ElementRef Ref { get; }

        public string FamilyName { get; }

        /// <summary>What the package parameter holds; null when the opening has no such text parameter.</summary>
        public string? Current { get; }

        public string TypeName { get; }
    }
}
