namespace BWICCompliance.Core.Services
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An in-memory cache of the latest compliance run for each project. Entries are keyed by the
    /// project key with a case-insensitive comparison. This class only holds and returns what it
    /// is given.
    /// </summary>
    public sealed class ComplianceRunCache
    {
        private readonly object _sync = new object();
        private readonly Dictionary<string, CacheEntry> _entries =
            new Dictionary<string, CacheEntry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Stores the evaluated openings and the name/context snapshot behind them for
        /// <paramref name="projectKey"/>, replacing any earlier entry for it.</summary>
        /// <exception cref="ArgumentException"><paramref name="projectKey"/> is null, empty, or
        /// white space.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="assessed"/> is null.</exception>
        public void Store(string projectKey, IReadOnlyList<AssessedOpening> assessed, LibraryNames names, RunContext context, DateTimeOffset storedUtc)
        {
            // A blank key is rejected here, and TryGet treats a blank key as a miss, so no entry
            // can ever sit under a blank key.
            if (string.IsNullOrWhiteSpace(projectKey))
            {
                throw new ArgumentException("A project key is required.", nameof(projectKey));
            }

            if (assessed is null)
            {
                throw new ArgumentNullException(nameof(assessed));
            }

            // Every read and write of the dictionary takes this one lock, because Dictionary is
            // not safe for concurrent writers.
            lock (_sync)
            {
                // Indexer assignment replaces any earlier run for the key. Keys differing only in
                // case, such as "P1" and "p1", share one entry. Null names or context are stored
                // as the empty defaults, so readers never see null there.
                _entries[projectKey] = new CacheEntry(assessed, names ?? LibraryNames.Empty, context ?? RunContext.None, storedUtc);
            }
        }

        /// <summary>Returns true with the cached run for <paramref name="projectKey"/> when one is
        /// held; otherwise false with a null run.</summary>
        public bool TryGet(string projectKey, out CachedRun run)
        {
            lock (_sync)
            {
                // The blank check is needed because a null key would make the dictionary lookup
                // throw. With it, a null key is simply a miss.
                if (!string.IsNullOrWhiteSpace(projectKey) && _entries.TryGetValue(projectKey, out CacheEntry entry))
                {
                    // Each hit builds a new CachedRun wrapper, but it holds the same assessed list
                    // reference that Store was given.
                    run = new CachedRun(entry.Assessed, entry.Names, entry.Context, entry.StoredUtc);
                    return true;
                }
            }

            // The out value is set only after the lock is released, on every miss path.
            run = null;
            return false;
        }

        /// <summary>Removes the cached run for <paramref name="projectKey"/>, when present.</summary>
        public void Invalidate(string projectKey)
        {
            lock (_sync)
            {
                _entries.Remove(projectKey);
            }
        }

        /// <summary>Removes every cached run.</summary>
        public void Clear()
        {
            lock (_sync)
            {
                _entries.Clear();
            }
        }

        /// <summary>
        /// Private holder, so callers only ever receive CachedRun instances and never the stored
        /// entry itself.
        /// </summary>
        private sealed class CacheEntry
        {
            public CacheEntry(IReadOnlyList<AssessedOpening> assessed, LibraryNames names, RunContext context, DateTimeOffset storedUtc)
            {
                Assessed = assessed;
                Names = names;
                Context = context;
                StoredUtc = storedUtc;
            }

            public IReadOnlyList<AssessedOpening> Assessed { get; }

            public LibraryNames Names { get; }

            public RunContext Context { get; }

            public DateTimeOffset StoredUtc { get; }
        }
    }

    /// <summary>A cached compliance run: the evaluated openings, the library names, and the
    /// context snapshot they were evaluated under.</summary>
    public sealed class CachedRun
    {
        public CachedRun(IReadOnlyList<AssessedOpening> assessed, LibraryNames names, RunContext context, DateTimeOffset storedUtc)
        {
            // Null inputs become empty defaults, so consumers of CachedRun need no null checks on
            // these members.
            Assessed = assessed ?? Array.Empty<AssessedOpening>();
            Names = names ?? LibraryNames.Empty;
            Context = context ?? RunContext.None;
            StoredUtc = storedUtc;
        }

        public IReadOnlyList<AssessedOpening> Assessed { get; }

        public LibraryNames Names { get; }

        public RunContext Context { get; }

        public DateTimeOffset StoredUtc { get; }
    }
}
