using System;

namespace BWICCompliance.Core.Ports.Data
{
    /// <summary>
    /// The version of the set of tested systems a check used: a hash of exactly those systems, so
    /// the same set always gives the same version whenever it is computed.
    /// </summary>
    public sealed class LibraryVersion
    {
        public LibraryVersion(string hash, int systemCount, DateTimeOffset computedUtc)
        {
            if (string.IsNullOrWhiteSpace(hash))
            {
                throw new ArgumentException("A library version needs its hash.", nameof(hash));
            }
            if (systemCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(systemCount), "A library cannot hold fewer than no systems.");
            }

            Hash = hash;
            SystemCount = systemCount;
            ComputedUtc = computedUtc;
        }

        /// <summary>The hash of the systems, such as "sha256:…".</summary>
        public string Hash { get; }

        /// <summary>How many systems the hash covers.</summary>
        public int SystemCount { get; }

        /// <summary>When the version was computed; not part of the version itself.</summary>
        public DateTimeOffset ComputedUtc { get; }
    }
}
