using System;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// One text value to set on one parameter of an opening.
    /// </summary>
    public sealed class ParameterValueWrite
    {
        public ParameterValueWrite(string parameterName, string value)
        {
            if (string.IsNullOrWhiteSpace(parameterName))
            {
                throw new ArgumentException("A value to write needs the parameter it goes into.", nameof(parameterName));
            }

            ParameterName = parameterName;
            // Compliance values are written as text; an empty value clears the parameter.
            Value = value ?? string.Empty;
        }

        /// <summary>The parameter the value goes into, looked up by name on the opening.</summary>
        public string ParameterName { get; }

        /// <summary>The text to set.</summary>
        public string Value { get; }
    }
}
