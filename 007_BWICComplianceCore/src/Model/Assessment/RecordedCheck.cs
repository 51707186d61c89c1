namespace BWICCompliance.Core.Model.Assessment {
    /// <summary>
    /// One check of a recorded opening, as the assessment record holds it: text only, so a record
    /// reads the same whatever this build's enums have become.
    /// </summary>
    public sealed class RecordedCheck {
        /// <param name="criterion">The criterion's id; null is read as empty.</param>
        /// <param name="label">The criterion's label; null is read as empty.</param>
        /// <param name="verdict">The verdict as recorded; null is read as empty.</param>
        /// <param name="model">What the model said, or null.</param>
        /// <param name="documented">What the documentation said, or null.</param>
        /// <param name="why">Why the check came out as it did, or null.</param>
        public RecordedCheck(string? criterion, string? label, string? verdict, string? model, string? documented, string? why) {
            Criterion = criterion ?? string.Empty;
            Label = label ?? string.Empty;
            Verdict = verdict ?? string.Empty;
            Model = model;
            Documented = documented;
            Why = why;
        }

        /// <summary>The criterion's id.</summary>
        public string Criterion { get; }

        /// <summary>The criterion's label.</summary>
        public string Label { get; }

        /// <summary>The verdict as recorded.</summary>
        public string Verdict { get; }

        /// <summary>What the model said, or null when not recorded.</summary>
        public string? Model { get; }

        /// <summary>What the documentation said, or null when not recorded.</summary>
        public string? Documented { get; }

        /// <summary>Why the check came out as it did, or null when not recorded.</summary>
        public string? Why { get; }
    }
}
