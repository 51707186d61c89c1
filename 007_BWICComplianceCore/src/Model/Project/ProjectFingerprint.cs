namespace BWICCompliance.Core.Model.Project {
    /// <summary>
    /// The identities a model file carries, each of which may legitimately be missing: a model
    /// that is not workshared has no central, an unsaved one no path, one never put in the cloud
    /// no cloud model.
    /// </summary>
    public sealed class ProjectFingerprint {
        /// <summary>Nothing could be read.</summary>
        public static ProjectFingerprint None { get; } = new ProjectFingerprint(null, null, null, null, null);

        /// <summary>Creates a fingerprint; a blank value is kept as null.</summary>
        public ProjectFingerprint(
            string creationGuid,
            string worksharingCentralGuid,
            string cloudModelGuid,
            string pathName,
            string title) {
            CreationGuid = Blank(creationGuid);
            WorksharingCentralGuid = Blank(worksharingCentralGuid);
            CloudModelGuid = Blank(cloudModelGuid);
            PathName = Blank(pathName);
            Title = Blank(title);
        }

        /// <summary>The GUID the model was created with; a copy saved from it keeps it.</summary>
        public string CreationGuid { get; }

        /// <summary>The central model's GUID, when the model is workshared.</summary>
        public string WorksharingCentralGuid { get; }

        /// <summary>The cloud model's GUID, when the model is in the cloud.</summary>
        public string CloudModelGuid { get; }

        /// <summary>Where the file is saved.</summary>
        public string PathName { get; }

        /// <summary>The model's title.</summary>
        public string Title { get; }

        private static string Blank(string value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
