using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Assessment;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Holds the figures of the latest parameter write of each project, so a record made afterwards
    /// can say what was written back into the model. Entries are keyed by the project key, compared
    /// without regard to case, as the scan and run caches key theirs.
    /// </summary>
    public sealed class ParameterWriteCache
    {
        /// <summary>
        /// One lock guards every read and write of the dictionary, since a plain Dictionary is not
        /// safe for concurrent use.
        /// </summary>
        private readonly object _sync = new object();
        private readonly Dictionary<string, ParameterWriteSummary> _entries =
            new Dictionary<string, ParameterWriteSummary>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Records a project's latest write. A later write of the same project replaces it.</summary>
        /// <exception cref="ArgumentException"><paramref name="projectKey"/> is null, empty, or white space.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="summary"/> is null.</exception>
        public void Store(string projectKey, ParameterWriteSummary summary)
        {
            if (string.IsNullOrWhiteSpace(projectKey))
            {
                throw new ArgumentException("A project key is required.", nameof(projectKey));
            }

            if (summary == null)
            {
                throw new ArgumentNullException(nameof(summary));
            }

            lock (_sync)
            {
                _entries[projectKey] = summary;
            }
        }

        /// <summary>
        /// True with the project's latest write when one is held; otherwise false with null. A blank
        /// key is a miss.
        /// </summary>
        public bool TryGet(string projectKey, out ParameterWriteSummary summary)
        {
            lock (_sync)
            {
                if (!string.IsNullOrWhiteSpace(projectKey) && _entries.TryGetValue(projectKey, out summary))
                {
                    return true;
                }
            }

            summary = null;
            return false;
        }
    }
}
