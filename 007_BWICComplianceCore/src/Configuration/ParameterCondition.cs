using System.Collections.Generic;

namespace BWICCompliance.Core.Configuration {
    /// <summary>
    /// A test of one parameter on a candidate element, as a detection rule states it.
    /// </summary>
    public sealed class ParameterCondition {
        /// <summary>The parameter's name, as the element carries it. An element without it fails every operator.</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>How the parameter is tested.</summary>
        public ParameterOperator Operator { get; set; } = ParameterOperator.Exists;

        /// <summary>
        /// What Equals, Contains and Matches compare with; any one of them is enough. Exists and
        /// IsTruthy ignore the list.
        /// </summary>
        public List<string> Values { get; set; } = new List<string>();
    }
}
