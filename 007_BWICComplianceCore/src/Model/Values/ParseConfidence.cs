namespace BWICCompliance.Core.Model.Values {
    /// <summary>
    /// How well a value was understood, weakest first: a lower member counts as weaker, so two
    /// confidences combine by keeping the lower. The names are written into settings files.
    /// </summary>
    public enum ParseConfidence {
        /// <summary>There was nothing to read.</summary>
        NotFound,
        /// <summary>Something was there, and it could not be read.</summary>
        Failed,
        /// <summary>Read out of prose or a loose name; worth confirming.</summary>
        Low,
        /// <summary>Read with an assumption, such as a duration with no criteria stated.</summary>
        Medium,
        /// <summary>Read with minor interpretation of its spelling.</summary>
        High,
        /// <summary>Read exactly once brought to a standard form or unit.</summary>
        Normalized,
        /// <summary>Read exactly as written.</summary>
        Exact,
        /// <summary>Stated by a person, in the documentation or the settings, and taken as given.</summary>
        UserStated,
        /// <summary>Established from the model itself: counted or measured.</summary>
        Verified
    }
}
