using System;
using System.Collections.Generic;

using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Database.Persistence
{
    /// <summary>
    /// The entry point for the tested system library. The application code depends
    /// on <see cref="ITestedSystemRepository"/> and never on SQLite or any other
    /// engine behind it.
    /// </summary>
    public static class TestedSystemLibrary
    {
        /// <summary>
        /// Opens the library. <paramref name="paths"/> names one SQLite file for
        /// each scope the deployment has configured.
        /// </summary>
        public static ITestedSystemRepository Open(
            IReadOnlyDictionary<LibraryScope, string> paths,
            IUserContext user,
            IClock clock,
            IAppLogger logger,
            bool seedDemoData = true)
        {
            // Whether demo data is seeded, and how each file is opened, is left to LibraryFactory.
            return LibraryFactory.Open(paths, user, clock, logger, seedDemoData);
        }

        /// <summary>
        /// Convenience for the common case: one file, holding the global library.
        /// </summary>
        public static ITestedSystemRepository OpenGlobal(
            string path,
            IUserContext user,
            IClock clock,
            IAppLogger logger,
            bool seedDemoData = true)
        {
            // A blank or whitespace path fails here, before any store is opened, so the caller
            // gets the argument name rather than an engine error.
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("A library path is required.", nameof(path));
            }

            // The other scopes are absent from the map, so reads skip them and writes to them fail
            // in StoreFor.
            return Open(
                new Dictionary<LibraryScope, string> { { LibraryScope.Global, path } },
                user,
                clock,
                logger,
                seedDemoData);
        }
    }
}
