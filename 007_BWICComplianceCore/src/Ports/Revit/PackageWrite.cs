using System;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// One package value to write onto one opening.
    /// </summary>
    public sealed class PackageWrite
    {
        public PackageWrite(ElementRef reference, string familyName, string parameterName, string value)
        {
            if (string.IsNullOrWhiteSpace(parameterName))
            {
                throw new ArgumentException("A package write needs the parameter it writes.", nameof(parameterName));
            }

            Ref = reference ?? throw new ArgumentNullException(nameof(reference));
            FamilyName = familyName ?? string.Empty;
            ParameterName = parameterName;
            // Written as text; an empty value clears the parameter.
            Value = value ?? string.Empty;
        }

        /// <summary>The opening written to.</summary>
        public ElementRef Ref { get; }

        /// <summary>The opening's family, so a failure can name what it was on.</summary>
        public string FamilyName { get; }

        /// <summary>The text parameter written.</summary>
        public string ParameterName { get; }

        /// <summary>The package written into it.</summary>
        public string Value { get; }
    }
}
