namespace BWICCompliance.Core.Model.Reporting {
    /// <summary>How strongly a report section or tile asks to be looked at.</summary>
    public enum ReportSeverity {
        /// <summary>
        /// Nothing to act on. First, so an unset severity never raises anything.
        /// </summary>
        Neutral,
        /// <summary>Something is uncertain or incomplete and is worth checking.</summary>
        Warning,
        /// <summary>Something could not be read or established, and what rests on it cannot be trusted.</summary>
        Problem
    }
}
