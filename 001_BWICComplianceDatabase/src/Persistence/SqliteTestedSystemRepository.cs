/*
 * Implements the tested-system repository over a set of LibraryStore instances keyed by
 * LibraryScope. Reads go through LibraryReader and LibraryMapper. Listing queries load the systems
 * of each scope in the query's chain and let LibraryScopeResolver choose the result, while lookups
 * by id and the manufacturer and product lists walk every configured store. Most writes go through
 * StoreFor, which refuses the Global scope and unconfigured scopes, and then run their
 * LibraryWriter calls inside one transaction per store. Drafts may be replaced, a lifecycle
 * transition must leave the content hash unchanged, and only archived records can be deleted.
 * Dispose disposes every store the repository was given.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Database.Persistence
{
    /// <summary>
    /// A <see cref="ITestedSystemRepository"/> over one SQLite file per scope.
    /// </summary>
    internal sealed class SqliteTestedSystemRepository : ITestedSystemRepository
    {
        /// <summary>
        /// One store per configured scope. Lookups that walk every store take them in this
        /// dictionary's enumeration order, and that order decides which store wins when an Id
        /// appears in more than one.
        /// </summary>
        private readonly IReadOnlyDictionary<LibraryScope, LibraryStore> _stores;
        private readonly IUserContext _user;
        private readonly IClock _clock;
        private readonly IAppLogger _logger;
        /// <summary>
        /// Guards only Dispose against running twice; the other methods do not consult it.
        /// </summary>
        private bool _disposed;

        public SqliteTestedSystemRepository(
            IReadOnlyDictionary<LibraryScope, LibraryStore> stores,
            IUserContext user,
            IClock clock,
            IAppLogger logger)
        {
            _stores = stores ?? throw new ArgumentNullException(nameof(stores));
            _user = user ?? throw new ArgumentNullException(nameof(user));
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
            // Every message is logged under this class's scope. A null logger, or a null result
            // from ForScope, throws here.
            _logger = logger?.ForScope(nameof(SqliteTestedSystemRepository))
                ?? throw new ArgumentNullException(nameof(logger));
        }

        public Task<IReadOnlyList<TestedSystem>> GetMatchableAsync(
            LibraryQuery query, CancellationToken cancellationToken = default)
        {
            // The work runs synchronously, and the resolver's result comes back as an already
            // completed task. With forMatching true, the resolver splits the loaded systems into
            // usable and excluded, and both counts are logged.
            var resolution = LibraryScopeResolver.Resolve(Load(query), query, forMatching: true);

            _logger.Info(
                $"Library: {resolution.Systems.Count} systems available for matching, " +
                $"{resolution.Excluded.Count} excluded.");

            return Task.FromResult(resolution.Systems);
        }

        public Task<IReadOnlyList<TestedSystem>> GetAllAsync(
            LibraryQuery query, CancellationToken cancellationToken = default)
        {
            // Same load as GetMatchableAsync, but resolved with forMatching false and without
            // logging.
            return Task.FromResult(LibraryScopeResolver.Resolve(
                Load(query), query, forMatching: false).Systems);
        }

        public Task<TestedSystem?> GetByIdAsync(
            string id, CancellationToken cancellationToken = default)
        {
            // A blank id reads as "not found" instead of throwing, unlike DeleteArchivedAsync.
            if (string.IsNullOrWhiteSpace(id))
            {
                return Task.FromResult<TestedSystem?>(null);
            }

            // Searches every store, not just one query's scope chain, and returns the first row
            // from the first store that has one.
            foreach (var pair in _stores)
            {
                var rows = LibraryReader.Systems(pair.Value, id, demoOnly: false);
                if (rows.Count > 0)
                {
                    return Task.FromResult<TestedSystem?>(
                        LibraryMapper.ToDomain(rows[0]));
                }
            }

            return Task.FromResult<TestedSystem?>(null);
        }

        public Task SaveDraftAsync(TestedSystem system, CancellationToken cancellationToken = default)
        {
            if (system == null)
            {
                throw new ArgumentNullException(nameof(system));
            }

            // The in-memory state is checked first, so a non-draft is rejected before any store is
            // opened or read.
            if (system.LifecycleState != LifecycleState.Draft)
            {
                throw new InvalidOperationException(
                    $"Only a draft can be saved. This system is {system.LifecycleState}. " +
                    "A verified record is never rewritten — create a revision instead.");
            }

            // Throws for Global or an unconfigured scope before anything is read, so drafts live
            // only in writable libraries.
            var store = StoreFor(system.Scope);

            // Only a stored draft may be replaced; any other stored state is
            // reported rather than overwritten.
            var existing = LibraryReader.LifecycleStateOf(store, system.Id);
            // A null state means no stored record, so the draft is simply inserted. The stored
            // text is compared ordinally with the enum name, so only an exact "Draft" allows
            // replacement.
            if (existing != null
                && !string.Equals(existing, LifecycleState.Draft.ToString(), StringComparison.Ordinal))
            {
                throw new InvalidOperationException(
                    $"The stored record {system.Id} is {existing} and cannot be overwritten. " +
                    "Create a revision instead.");
            }

            // The current user and clock time are stamped into the row here, once per save.
            var row = LibraryMapper.ToRow(system, _user.Identity, _clock.UtcNow);

            // Documents, the delete and the insert all share one transaction, committed only after
            // every write has run.
            using (var transaction = store.Begin())
            {
                foreach (var evidence in row.Evidence)
                {
                    // Evidence without a document has nothing to upsert here; it travels with the
                    // system row.
                    if (evidence.Document != null)
                    {
                        LibraryWriter.UpsertDocument(store, transaction, evidence.Document);
                    }
                }

                if (existing != null)
                {
                    // A replaced draft is deleted and then reinserted rather than updated in
                    // place.
                    LibraryWriter.DeleteSystem(store, transaction, system.Id);
                }

                LibraryWriter.InsertSystem(store, transaction, row);
                transaction.Commit();
            }

            _logger.Info($"Saved draft {system.Id} revision {system.Revision}.");

            return Task.CompletedTask;
        }

        public Task ApplyTransitionAsync(TestedSystem system, CancellationToken cancellationToken = default)
        {
            if (system == null)
            {
                throw new ArgumentNullException(nameof(system));
            }

            var store = StoreFor(system.Scope);

            // The hash is read only from the store for the system's own scope, so a record held in
            // another scope is reported as missing.
            var stored = LibraryReader.ContentHashOf(store, system.Id);
            if (stored == null)
            {
                throw new InvalidOperationException(
                    $"No stored record {system.Id} to move.");
            }

            // A lifecycle transition records a DECISION about a record, not an
            // edit to it. If the content differs from what is stored, someone is
            // trying to change a record while moving it through the workflow.
            if (!string.Equals(TestedSystemHash.Compute(system), stored, StringComparison.Ordinal))
            {
                throw new InvalidOperationException(
                    $"The content of {system.Id} changed during a lifecycle transition. " +
                    "A transition records a decision about a record; it does not edit one.");
            }

            using (var transaction = store.Begin())
            {
                // The new state and its time are written in the same transaction as any
                // verification record, so the two commit together.
                LibraryWriter.UpdateLifecycle(
                    store, transaction, system.Id,
                    system.LifecycleState.ToString(), _clock.UtcNow);

                if (system.Verification != null)
                {
                    // The decision enum is stored as its name text, and the snapshot hash is
                    // copied as given.
                    LibraryWriter.InsertVerification(store, transaction, system.Id,
                        new VerificationRecordRow
                        {
                            Id = system.Verification.Id,
                            TestedSystemId = system.Id,
                            ReviewerUserId = system.Verification.ReviewerUserId,
                            Decision = system.Verification.Decision.ToString(),
                            DecidedUtc = system.Verification.DecidedUtc,
                            SnapshotHash = system.Verification.SnapshotHash,
                            Comments = system.Verification.Comments,
                        });
                }

                transaction.Commit();
            }

            _logger.Info($"{system.Id} is now {system.LifecycleState}.");

            return Task.CompletedTask;
        }

        public Task<IReadOnlyList<Manufacturer>> GetManufacturersAsync(
            CancellationToken cancellationToken = default)
        {
            // Keyed by Id alone, so a record found in a later library replaces
            // the one with the same Id from an earlier library.
            var byId = new Dictionary<string, Manufacturer>(StringComparer.Ordinal);

            foreach (var pair in _stores)
            {
                // Reads every configured store, whatever the scope of a caller's query.
                foreach (var row in LibraryReader.Manufacturers(pair.Value))
                {
                    byId[row.Id] = LibraryMapper.ToDomain(row);
                }
            }

            return Task.FromResult<IReadOnlyList<Manufacturer>>(byId.Values.ToList());
        }

        public Task<IReadOnlyList<Product>> GetProductsAsync(
            CancellationToken cancellationToken = default)
        {
            // Keyed by Id alone, as with manufacturers — see GetManufacturersAsync.
            var byId = new Dictionary<string, Product>(StringComparer.Ordinal);

            foreach (var pair in _stores)
            {
                foreach (var row in LibraryReader.Products(pair.Value))
                {
                    byId[row.Id] = LibraryMapper.ToDomain(row);
                }
            }

            return Task.FromResult<IReadOnlyList<Product>>(byId.Values.ToList());
        }

        /// <summary>
        /// The scope defaults to Project, and StoreFor still refuses Global when it is passed in
        /// explicitly.
        /// </summary>
        public Task SaveManufacturerAsync(
            Manufacturer manufacturer,
            LibraryScope scope = LibraryScope.Project,
            CancellationToken cancellationToken = default)
        {
            if (manufacturer == null)
            {
                throw new ArgumentNullException(nameof(manufacturer));
            }

            // Checked before the store is resolved, so a demo record is refused whatever scope was
            // asked for.
            if (manufacturer.IsDemoData)
            {
                throw new InvalidOperationException(
                    "Demo records ship with the product. Writing one into a customer's " +
                    "library would put a placeholder where a real manufacturer belongs.");
            }

            var store = StoreFor(scope);

            using (var transaction = store.Begin())
            {
                // Each save runs in its own transaction on the chosen store.
                LibraryWriter.UpsertManufacturer(store, transaction, LibraryMapper.ToRow(manufacturer));
                transaction.Commit();
            }

            _logger.Info($"Saved manufacturer {manufacturer.Id} to the {scope} library.");

            return Task.CompletedTask;
        }

        public Task SaveProductAsync(
            Product product,
            LibraryScope scope = LibraryScope.Project,
            CancellationToken cancellationToken = default)
        {
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            if (product.IsDemoData)
            {
                throw new InvalidOperationException(
                    "Demo records ship with the product and are not written into a customer's library.");
            }

            var store = StoreFor(scope);

            using (var transaction = store.Begin())
            {
                LibraryWriter.UpsertProduct(store, transaction, LibraryMapper.ToRow(product));
                transaction.Commit();
            }

            _logger.Info($"Saved product {product.Id} to the {scope} library.");

            return Task.CompletedTask;
        }

        public async Task<LibraryVersion> GetVersionAsync(
            LibraryQuery query, CancellationToken cancellationToken = default)
        {
            // Only matchable systems feed the version, so excluded systems cannot change it. The
            // current clock time is passed along with them.
            var matchable = await GetMatchableAsync(query, cancellationToken).ConfigureAwait(false);

            return LibraryScopeResolver.ComputeVersion(matchable, _clock.UtcNow);
        }

        public Task<int> DeleteDemoDataAsync(CancellationToken cancellationToken = default)
        {
            // Walks every store, including Global, which StoreFor would refuse for other writes.
            int removed = 0;

            foreach (var pair in _stores)
            {
                // Each store commits on its own, so a failure part-way leaves the deletions in
                // earlier stores committed.
                using (var transaction = pair.Value.Begin())
                {
                    removed += LibraryWriter.DeleteDemoData(pair.Value, transaction);
                    transaction.Commit();
                }
            }

            _logger.Info($"Removed {removed} demo systems.");

            return Task.FromResult(removed);
        }

        public Task DeleteArchivedAsync(string id, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("A record id is required.", nameof(id));
            }

            // Find the record and the store that holds it — a deletion is scoped
            // to the library that owns the record.
            LibraryStore? store = null;
            // Meaningful only once a store holding the id has been found.
            LibraryScope scope = default;
            string? lifecycleState = null;

            // The first store in enumeration order that knows the id is taken as its owner.
            foreach (var pair in _stores)
            {
                var state = LibraryReader.LifecycleStateOf(pair.Value, id);
                if (state != null)
                {
                    store = pair.Value;
                    scope = pair.Key;
                    lifecycleState = state;
                    break;
                }
            }

            if (store == null)
            {
                throw new InvalidOperationException($"No stored record {id} to remove.");
            }

            // Checked after the lookup, so a record in the global library gets this message rather
            // than "no stored record".
            if (scope == LibraryScope.Global)
            {
                throw new InvalidOperationException(
                    "The global library ships with the product and is read-only, so nothing can be " +
                    "removed from it.");
            }

            // The state is non-null here because a store was found. The ordinal match means only
            // the exact text "Archived" passes.
            if (!string.Equals(lifecycleState, LifecycleState.Archived.ToString(), StringComparison.Ordinal))
            {
                throw new InvalidOperationException(
                    $"The stored record {id} is {lifecycleState}. Only an archived record is removed.");
            }

            // Writes straight to the found store without StoreFor, since the Global check above
            // has already run.
            using (var transaction = store.Begin())
            {
                LibraryWriter.DeleteSystem(store, transaction, id);
                transaction.Commit();
            }

            _logger.Info($"{id} was removed from the {scope} library by {_user.Identity}.");

            return Task.CompletedTask;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // The flag is set before the stores are disposed, so a second call returns at once
            // even if a store's Dispose threw.
            _disposed = true;

            foreach (var pair in _stores)
            {
                pair.Value.Dispose();
            }
        }

        /// <summary>
        /// Rows from each scope in the chain are concatenated in chain order, and no de-duplication
        /// by Id happens here.
        /// </summary>
        private IReadOnlyList<TestedSystem> Load(LibraryQuery query)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            var all = new List<TestedSystem>();

            foreach (var scope in query.ScopeChain)
            {
                if (!_stores.TryGetValue(scope, out var store))
                {
                    // A scope named in the chain without a configured store is skipped silently.
                    continue;
                }

                foreach (var row in LibraryReader.Systems(store, id: null, demoOnly: false))
                {
                    all.Add(LibraryMapper.ToDomain(row));
                }
            }

            return all;
        }

        private LibraryStore StoreFor(LibraryScope scope)
        {
            // The unconfigured-scope check runs first, so a missing Global store reports as
            // unconfigured rather than read-only.
            if (!_stores.TryGetValue(scope, out var store))
            {
                throw new InvalidOperationException(
                    $"No {scope} library is configured, so nothing can be written to it.");
            }

            if (scope == LibraryScope.Global)
            {
                throw new InvalidOperationException(
                    "The global library ships with the product and is read-only. " +
                    "Save to the company or project library instead.");
            }

            return store;
        }
    }
}
