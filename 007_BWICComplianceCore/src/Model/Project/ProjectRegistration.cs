using System;

namespace BWICCompliance.Core.Model.Project {
    /// <summary>
    /// The licence identity stamped on a model: the project id, the file it was stamped on, and
    /// when and by whom.
    /// </summary>
    public sealed class ProjectRegistration {
        /// <summary>Creates a registration.</summary>
        /// <param name="projectId">The project's licence id.</param>
        /// <param name="fingerprint">The identities of the file it was stamped on; null is read as none.</param>
        /// <param name="stampedUtc">When it was stamped.</param>
        /// <param name="stampedBy">Who stamped it, or null.</param>
        public ProjectRegistration(string projectId, ProjectFingerprint fingerprint, DateTimeOffset stampedUtc, string stampedBy) {
            if (string.IsNullOrWhiteSpace(projectId)) {
                throw new ArgumentException("A registration needs a project id.", nameof(projectId));
            }
            ProjectId = projectId;
            Fingerprint = fingerprint ?? ProjectFingerprint.None;
            StampedUtc = stampedUtc;
            StampedBy = stampedBy;
        }

        /// <summary>The project's licence id.</summary>
        public string ProjectId { get; }

        /// <summary>The identities of the file it was stamped on.</summary>
        public ProjectFingerprint Fingerprint { get; }

        /// <summary>When it was stamped.</summary>
        public DateTimeOffset StampedUtc { get; }

        /// <summary>Who stamped it, or null.</summary>
        public string StampedBy { get; }
    }
}
