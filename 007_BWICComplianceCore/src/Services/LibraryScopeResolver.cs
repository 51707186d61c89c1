using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Ports.Data;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Resolves the inheritance chain <c>global → public registry → group → workspace</c>: merges the systems a
    /// project may use and computes the snapshot's deterministic version from the systems it actually used.
    /// </summary>
    /// <remarks>
    /// This resolves a set; it never performs a match. Suppression must be explainable — which is why every
    /// non-resolved system comes back through <see cref="LibraryResolution.Excluded"/> with a reason rather than
    /// being dropped.
    /// </remarks>
    public static class LibraryScopeResolver
    {
        /// <exception cref="ArgumentNullException"><paramref name="systems"/> or <paramref name="query"/> is null.</exception>
        public static LibraryResolution Resolve(
            IReadOnlyList<TestedSystem> systems, LibraryQuery query, bool forMatching)
        {
            if (systems == null) throw new ArgumentNullException(nameof(systems));
            if (query == null) throw new ArgumentNullException(nameof(query));

            // Rank each scope by its position in the chain: a later scope wins a collision.
            var scopeRank = new Dictionary<LibraryScope, int>();
            // A scope listed twice keeps the rank of its last position, because a later assignment
            // overwrites an earlier one.
            for (var index = 0; index < query.ScopeChain.Count; index++)
                scopeRank[query.ScopeChain[index]] = index;

            var winner = new Dictionary<string, TestedSystem>(StringComparer.Ordinal);
            var winnerRank = new Dictionary<string, int>(StringComparer.Ordinal);
            var excluded = new List<ExcludedSystem>();

            foreach (var system in systems)
            {
                if (!scopeRank.TryGetValue(system.Scope, out var rank))
                {
                    // Not one of this project's scopes, so it is output for completeness, not something that is used.
                    excluded.Add(new ExcludedSystem(system,
                        "Its scope (" + system.Scope + ") is not in this project's scope chain."));
                    continue;
                }

                // Filtering happens before precedence is considered, so a rejected higher-scope
                // record never hides a usable lower-scope record with the same id; the lower one
                // wins instead.
                var rejected = Filter(system, query, forMatching);
                if (rejected != null)
                {
                    excluded.Add(new ExcludedSystem(system, rejected));
                    continue;
                }

                // Using >= means that when two records have the same id in the same scope, the
                // first one listed wins and the later one is excluded.
                if (winnerRank.TryGetValue(system.Id, out var existingRank) && existingRank >= rank)
                {
                    excluded.Add(new ExcludedSystem(system,
                        "A " + query.ScopeChain[existingRank] + " record with the same id takes precedence."));
                    continue;
                }

                // The record being displaced is added to Excluded, so every input ends up either
                // resolved or excluded with a reason, never silently dropped.
                if (winner.ContainsKey(system.Id))
                    excluded.Add(new ExcludedSystem(winner[system.Id],
                        "Replaced by the " + system.Scope + " record with the same id."));

                winner[system.Id] = system;
                winnerRank[system.Id] = rank;
            }

            var resolved = new List<TestedSystem>(winner.Count);
            foreach (var entry in winner) resolved.Add(entry.Value);
            // Sorting ordinally by id makes Systems independent of input order and of the culture
            // of the machine.
            resolved.Sort(delegate (TestedSystem left, TestedSystem right)
                { return string.CompareOrdinal(left.Id, right.Id); });

            return new LibraryResolution(resolved, excluded);
        }

        /// <summary>The reason for excluding a system, or <c>null</c> to keep it.</summary>
        /// <remarks>
        /// Demo data never reaches a project that did not ask for it; when matching, an unavailable system or one
        /// whose evidence is weaker than the project accepts is left out; and a system whose manufacturer is not on
        /// the project's approved list is left out.
        /// </remarks>
        private static string Filter(TestedSystem system, LibraryQuery query, bool forMatching)
        {
            if (system.IsDemoData && !query.IncludeDemoData)
                return "DEMO DATA — NOT FOR CONSTRUCTION.";

            if (forMatching)
            {
                var unavailability = system.DescribeUnavailability();
                if (unavailability != null) return unavailability;

                // A higher EvidenceBasis value means weaker evidence, so any basis ordered after
                // the accepted minimum is rejected.
                if (query.MinimumEvidenceBasis.HasValue &&
                    system.EvidenceBasis > query.MinimumEvidenceBasis.Value)
                    return "This project accepts nothing weaker than " +
                           query.MinimumEvidenceBasis.Value + ", and this system is " + system.EvidenceBasis + ".";
            }

            // An empty approved list allows every manufacturer. Comparison ignores case,
            // consistent with how LibraryNames matches ids.
            if (query.ApprovedManufacturerIds.Count > 0 &&
                !Contains(query.ApprovedManufacturerIds, system.ManufacturerId))
                return "Its manufacturer is not on this project's approved list.";

            return null;
        }

        private static bool Contains(IReadOnlyList<string> values, string value)
        {
            foreach (var existing in values)
                if (string.Equals(existing, value, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <exception cref="ArgumentNullException"><paramref name="resolved"/> is null.</exception>
        public static LibraryVersion ComputeVersion(
            IReadOnlyList<TestedSystem> resolved, DateTimeOffset computedUtc)
        {
            if (resolved == null) throw new ArgumentNullException(nameof(resolved));

            // Order must not change the result: sort the "id@revision:contenthash" pairs ordinally.
            var pairs = new List<string>(resolved.Count);
            foreach (var system in resolved)
                pairs.Add(system.Id + "@" + system.Revision.ToString(CultureInfo.InvariantCulture) + ":" + TestedSystemHash.Compute(system));
            pairs.Sort(StringComparer.Ordinal);

            using (var sha = SHA256.Create())
            {
                // Joining with a newline relies on ids and hashes containing no newline, since
                // otherwise two different sets could produce the same input.
                var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", pairs)));
                // The capacity is the 7-character prefix plus 64 hex digits for the 32-byte
                // SHA-256 hash.
                var hex = new StringBuilder("sha256:", 7 + 64);
                foreach (var b in bytes) hex.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                return new LibraryVersion(hex.ToString(), resolved.Count, computedUtc);
            }
        }
    }

    /// <summary>The outcome of resolving the library for one project or engine.</summary>
    public sealed class LibraryResolution
    {
        public LibraryResolution(
            IReadOnlyList<TestedSystem> systems, IReadOnlyList<ExcludedSystem> excluded)
        {
            Systems = systems ?? throw new ArgumentNullException(nameof(systems));
            Excluded = excluded ?? throw new ArgumentNullException(nameof(excluded));
        }

        /// <summary>The systems the matcher may use, each exactly once, in ordinal id order.</summary>
        public IReadOnlyList<TestedSystem> Systems { get; }

        /// <summary>Every system left out, each with the reason — suppression must be explainable.</summary>
        public IReadOnlyList<ExcludedSystem> Excluded { get; }
    }

    /// <summary>A library system that was left out of resolution, and why.</summary>
    public sealed class ExcludedSystem
    {
        public ExcludedSystem(TestedSystem system, string reason)
        {
            System = system ?? throw new ArgumentNullException(nameof(system));
            Reason = reason ?? throw new ArgumentNullException(nameof(reason));
        }

        public TestedSystem System { get; }
        public string Reason { get; }

        public override string ToString() => System.Id + ": " + Reason;
    }
}
