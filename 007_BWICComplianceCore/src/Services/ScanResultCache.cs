using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Holds the most recent scan of each project, so opening the dashboard does not have to repeat one.
    ///
    /// Entries are keyed to a specific project, compared without regard to case.
    /// </summary>
    public sealed class ScanResultCache
    {
        /// <summary>
        /// One lock guards every read and write of the dictionary, since a plain Dictionary is not
        /// safe for concurrent use.
        /// </summary>
        private readonly object _sync = new object();
        private readonly Dictionary<string, CacheEntry> _entries =
            new Dictionary<string, CacheEntry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Records the result of scanning a project. A later scan of the same project replaces it.</summary>
        public void Store(string projectKey, ModelScanResult result)
        {
            if (string.IsNullOrWhiteSpace(projectKey))
            {
                throw new ArgumentException("A project key is required.", nameof(projectKey));
            }
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            lock (_sync)
            {
                // The indexer overwrites any earlier entry, so only the latest scan per project is
                // kept, and the stored time is the moment of storing, not of scanning.
                _entries[projectKey] = new CacheEntry(result, DateTimeOffset.UtcNow);
            }
        }

        /// <summary>True when a scan of this project has already been stored.</summary>
        public bool TryGet(string projectKey, out ModelScanResult result, out DateTimeOffset storedUtc)
        {
            lock (_sync)
            {
                // A blank key is treated as a miss rather than thrown on, unlike Store; both out
                // values are then reset below so callers never see stale data.
                if (!string.IsNullOrWhiteSpace(projectKey) && _entries.TryGetValue(projectKey, out CacheEntry entry))
                {
                    result = entry.Result;
                    storedUtc = entry.StoredUtc;
                    return true;
                }
            }
            result = null;
            storedUtc = default;
            return false;
        }

        /// <summary>Forgets a project's scan, so the next one reads the model again.</summary>
        public void Invalidate(string projectKey)
        {
            lock (_sync)
            {
                // Remove on a missing key just returns false, so invalidating an unknown project
                // is harmless; a null key would throw from the dictionary.
                _entries.Remove(projectKey);
            }
        }

        /// <summary>
        /// Drops every project's scan, so each next request reads its model again.
        /// </summary>
        public void Clear()
        {
            lock (_sync)
            {
                _entries.Clear();
            }
        }

        /// <summary>
        /// Pairs a result with when it was stored, so TryGet can report how old the cached scan is.
        /// </summary>
        private sealed class CacheEntry
        {
            public CacheEntry(ModelScanResult result, DateTimeOffset storedUtc)
            {
                Result = result;
                StoredUtc = storedUtc;
            }

            public ModelScanResult Result { get; }
            public DateTimeOffset StoredUtc { get; }
        }
    }
}
