/*
 * Builds the SQLite-backed tested-system repository from a map of library scopes to file paths.
 * Open walks the map and hands each non-blank path to OpenOne. OpenOne creates the folder if
 * needed and brings the file to the current schema through LibrarySchema.Apply. Only the global
 * store then passes through SeedIfNeeded, and only when seeding is requested. Seed writes the demo
 * manufacturer, products, evidence documents and systems inside one transaction. SeedIfNeeded
 * records a DemoSeeded state flag afterwards, so later opens skip the demo set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Database.Persistence
{
    /// <summary>Opens each configured library file, migrated to the current schema version, and
    /// seeds the demo records into the global library.</summary>
    internal static class LibraryFactory
    {
        /// <summary>
        /// Throws if paths or logger is null, and uses user for every non-blank path. If no path
        /// survives the blank filter it throws; for example, a map whose only entry is Global with
        /// a whitespace path yields zero stores.
        /// </summary>
        public static SqliteTestedSystemRepository Open(
            IReadOnlyDictionary<LibraryScope, string> paths, IUserContext user, IClock clock,
            IAppLogger logger, bool seedDemoData = true)
        {
            if (paths is null) throw new ArgumentNullException(nameof(paths));
            if (logger is null) throw new ArgumentNullException(nameof(logger));
            var stores = new Dictionary<LibraryScope, LibraryStore>();
            foreach (KeyValuePair<LibraryScope, string> pair in paths)
            {
                // A blank path means that scope is left out of the repository; it is not treated
                // as an error.
                if (string.IsNullOrWhiteSpace(pair.Value)) continue;
                LibraryStore store = OpenOne(pair.Value, user.DisplayName, logger);
                stores[pair.Key] = store;
                // Seeding failures are caught and logged inside SeedIfNeeded, so they never stop
                // the open or affect the other scopes.
                if (pair.Key == LibraryScope.Global && seedDemoData) SeedIfNeeded(store, clock, logger);
            }
            if (stores.Count == 0)
                throw new InvalidOperationException("No library file is configured, so there is nothing to match against.");
            return new SqliteTestedSystemRepository(stores, user, clock, logger);
        }

        private static LibraryStore OpenOne(string path, string user, IAppLogger logger)
        {
            // A bare file name such as 'library.db' gives an empty directory, meaning the current
            // working directory, so nothing is created for it.
            string? directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            // Existence is sampled before the connection is opened so the log can tell a newly
            // created library from an upgraded one.
            bool existed = File.Exists(path);
            var store = new LibraryStore(SqliteConnectionSource.Open(path), path);
            // Apply's return value is compared with CurrentVersion below. An existing file already
            // at the current version logs nothing.
            int was = LibrarySchema.Apply(store, user, logger);
            if (!existed) logger.Info($"Created library '{path}' at schema version {LibrarySchema.CurrentVersion}.");
            else if (was != LibrarySchema.CurrentVersion)
                logger.Info($"Upgraded library '{path}' from schema version {was}.");
            return store;
        }

        /// <summary>Seeds the demo records once. A library that already holds records is marked as
        /// seeded without receiving them.</summary>
        private static void SeedIfNeeded(LibraryStore store, IClock clock, IAppLogger logger)
        {
            // Every exception is caught and logged, including the validation failure thrown by
            // Seed. The flag is set only after Seed returns, so a failed attempt leaves it unset
            // and the next open retries.
            try
            {
                if (LibraryState.IsSet(store, LibraryState.DemoSeeded)) return;
                // A library that already has systems is flagged without seeding, so demo records
                // are not added to a populated library.
                if (LibraryState.HasSystems(store))
                {
                    LibraryState.Set(store, LibraryState.DemoSeeded, "library already had records", clock.UtcNow);
                    return;
                }
                Seed(store, clock, logger);
                LibraryState.Set(store, LibraryState.DemoSeeded, "seeded", clock.UtcNow);
            }
            catch (Exception ex)
            {
                logger.Error("The demo records could not be seeded into the global library. The library "
                    + "is usable and every other record in it is unaffected; the demo records are simply "
                    + "absent, and this will be attempted again the next time the library is opened.", ex);
            }
        }

        /// <summary>
        /// All writes share one transaction that is committed only after every system has validated
        /// and been inserted. A throw part-way disposes the uncommitted transaction, which rolls it
        /// back and leaves none of the demo rows behind.
        /// </summary>
        private static void Seed(LibraryStore store, IClock clock, IAppLogger logger)
        {
            IReadOnlyList<TestedSystem> systems = DemoLibrary.BuildSystems();
            using (System.Data.Common.DbTransaction tx = store.Begin())
            {
                LibraryWriter.UpsertManufacturer(store, tx, LibraryMapper.ToRow(DemoLibrary.BuildManufacturer()));
                foreach (Product product in DemoLibrary.BuildProducts())
                    LibraryWriter.UpsertProduct(store, tx, LibraryMapper.ToRow(product));
                foreach (TestedSystem system in systems)
                {
                    // Validate is called with false as its second argument. Any error-level
                    // problem aborts the whole seed, and the error messages are joined with '; '.
                    IReadOnlyList<ValidationProblem> problems = TestedSystemValidator.Validate(system, false);
                    if (TestedSystemValidator.HasErrors(problems))
                        throw new InvalidOperationException("The shipped demo library does not satisfy its own "
                            + "validation rules: " + string.Join("; ", System.Linq.Enumerable.Select(
                                System.Linq.Enumerable.Where(problems, p => p.IsError), p => p.Message)));
                    // The mapper receives 'seed' and the clock's current time alongside the
                    // system.
                    TestedSystemRow row = LibraryMapper.ToRow(system, "seed", clock.UtcNow);
                    // Evidence documents are upserted before the system row is inserted. Links
                    // with no Document object are skipped here.
                    foreach (TestedSystemEvidenceRow link in row.Evidence)
                        if (link.Document is not null) LibraryWriter.UpsertDocument(store, tx, link.Document);
                    LibraryWriter.InsertSystem(store, tx, row);
                }
                tx.Commit();
            }
            logger.Info($"Seeded {systems.Count} demo systems, every one labelled "
                + "'DEMO DATA — NOT FOR CONSTRUCTION' and none of them matchable.");
        }
    }
}
