namespace BWICCompliance.Rules.Evaluation
{
    /// <summary>
    /// Whether what a service is made of decides how it is firestopped.
    /// </summary>
    public enum MaterialRelevance
    {
        /// <summary>The kind of service is not established, so whether its material matters cannot be said. First, so an unset value claims nothing.</summary>
        Unknown,

        /// <summary>The material decides the seal: a plastic pipe and a steel one are not stopped the same way.</summary>
        Yes,

        /// <summary>The service is tested as what it is, whatever it is made of.</summary>
        No,
    }
}
