using System;

namespace BWICCompliance.Core.Model.Rules {
    /// <summary>
    /// The condition under which a criterion or required datum applies: a value read from the model
    /// equals the expected text.
    /// </summary>
    public sealed class AppliesWhen {
        /// <param name="modelPath">The model value the condition reads, such as "host.kind".</param>
        /// <param name="expectedValue">The text it must equal, compared ignoring case.</param>
        /// <param name="because">The ruleset author's own explanation, shown when the condition does not hold.</param>
        public AppliesWhen(string modelPath, string expectedValue, string because) {
            ModelPath = modelPath ?? throw new ArgumentNullException(nameof(modelPath));
            ExpectedValue = expectedValue ?? throw new ArgumentNullException(nameof(expectedValue));
            Because = because;
        }

        /// <summary>The model value the condition reads.</summary>
        public string ModelPath { get; }

        /// <summary>The text the value must equal, compared ignoring case.</summary>
        public string ExpectedValue { get; }

        /// <summary>The ruleset author's own explanation, or null for the generated one.</summary>
        public string Because { get; }
    }
}
