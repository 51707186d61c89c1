using System;

namespace BWICCompliance.Core.Model.Project {
    /// <summary>
    /// Compares a stored registration with the identities of the file open now, and says in a
    /// sentence what a mismatch means.
    /// </summary>
    public static class ProjectIdentityCheck {
        /// <summary>
        /// How <paramref name="registration"/> compares with <paramref name="current"/>. A GUID
        /// both sides state decides; the path is only compared when no GUID can be.
        /// </summary>
        public static ProjectRecognition Recognise(ProjectRegistration registration, ProjectFingerprint current) {
            if (registration == null) {
                return ProjectRecognition.NotRegistered;
            }
            ProjectFingerprint stamped = registration.Fingerprint;
            if (current == null || Nothing(current)) {
                return ProjectRecognition.Unconfirmed;
            }

            // Any identity both sides state and disagree on means another model.
            if (Differ(stamped.CreationGuid, current.CreationGuid)
                || Differ(stamped.WorksharingCentralGuid, current.WorksharingCentralGuid)
                || Differ(stamped.CloudModelGuid, current.CloudModelGuid)) {
                return ProjectRecognition.Different;
            }

            // A shared central or cloud model is the same project wherever each person's copy is saved.
            if (Agree(stamped.WorksharingCentralGuid, current.WorksharingCentralGuid)
                || Agree(stamped.CloudModelGuid, current.CloudModelGuid)) {
                return ProjectRecognition.Recognised;
            }

            if (Agree(stamped.CreationGuid, current.CreationGuid)) {
                return Differ(stamped.PathName, current.PathName) ? ProjectRecognition.Moved : ProjectRecognition.Recognised;
            }

            // No GUID to compare: only the path can say it is the same file.
            return Agree(stamped.PathName, current.PathName) ? ProjectRecognition.Recognised : ProjectRecognition.Unconfirmed;
        }

        /// <summary>The sentence a result carries for <paramref name="recognition"/>, or null when it needs none.</summary>
        public static string Caveat(ProjectRecognition recognition) {
            switch (recognition) {
                case ProjectRecognition.Moved:
                    return "This model carries a project registration, but it has been saved under another name or in another place "
                        + "since it was registered. If it is a copy rather than the registered project, register it in Project Settings.";
                case ProjectRecognition.Different:
                    return "This model carries a project registration that was made on a different model. "
                        + "Register this model in Project Settings before relying on the licence's project.";
                case ProjectRecognition.Unconfirmed:
                    return "This model's identity could not be read, so its project registration could not be checked against it.";
                default:
                    return null;
            }
        }

        private static bool Nothing(ProjectFingerprint fingerprint)
            => fingerprint.CreationGuid == null
               && fingerprint.WorksharingCentralGuid == null
               && fingerprint.CloudModelGuid == null
               && fingerprint.PathName == null
               && fingerprint.Title == null;

        private static bool Agree(string stamped, string current)
            => stamped != null && current != null && string.Equals(stamped, current, StringComparison.OrdinalIgnoreCase);

        private static bool Differ(string stamped, string current)
            => stamped != null && current != null && !string.Equals(stamped, current, StringComparison.OrdinalIgnoreCase);
    }
}
