using System;

namespace BWICCompliance.Rules.Serialisation
{
    /// <summary>
    /// A ruleset file could not be loaded faithfully. <see cref="RulesetReader"/> throws
    /// this rather than loading anyway: approving against a mis-read ruleset is a worse
    /// outcome than refusing it.
    /// </summary>
    public sealed class RulesetFormatException : Exception
    {
        /// <summary>
        /// The message carries the source name, while Problem alone is what the provider shows
        /// against the file.
        /// </summary>
        public RulesetFormatException(string source, string problem)
            : base("The ruleset '" + source + "' could not be read. " + problem)
        {
            Source_ = source;
            Problem = problem;
        }

        /// <summary>
        /// The underscore keeps this apart from the inherited Exception.Source, which a property
        /// named Source would hide.
        /// </summary>
        public string Source_ { get; }

        public string Problem { get; }
    }
}
