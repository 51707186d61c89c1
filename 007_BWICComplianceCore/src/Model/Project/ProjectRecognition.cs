namespace BWICCompliance.Core.Model.Project {
    /// <summary>How the registration a model carries compares with the file opened now.</summary>
    public enum ProjectRecognition {
        /// <summary>No registration is stored. First, so an unset value is never read as recognised.</summary>
        NotRegistered,
        /// <summary>The file is the one the registration was stamped on.</summary>
        Recognised,
        /// <summary>The same model, saved under another name or in another place since it was stamped.</summary>
        Moved,
        /// <summary>The registration was stamped on a different model.</summary>
        Different,
        /// <summary>The file's identity could not be read, so the registration could not be checked.</summary>
        Unconfirmed
    }
}
