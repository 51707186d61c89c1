using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Model.Library;

namespace BWICCompliance.Core.Ports.Data
{
    /// <summary>
    /// The tested-systems library: every scope the deployment has opened, read as one, written one
    /// scope at a time. The global library ships with the product and is never written.
    /// </summary>
    public interface ITestedSystemRepository : IDisposable
    {
        /// <summary>The systems a compliance check may match against, under <paramref name="query"/>.</summary>
        Task<IReadOnlyList<TestedSystem>> GetMatchableAsync(
            LibraryQuery query, CancellationToken cancellationToken = default);

        /// <summary>Every system the query reaches, whether or not it may be matched.</summary>
        Task<IReadOnlyList<TestedSystem>> GetAllAsync(
            LibraryQuery query, CancellationToken cancellationToken = default);

        /// <summary>The stored system with <paramref name="id"/>, or null when there is none.</summary>
        Task<TestedSystem?> GetByIdAsync(
            string id, CancellationToken cancellationToken = default);

        /// <summary>Stores a draft, new or edited.</summary>
        Task SaveDraftAsync(TestedSystem system, CancellationToken cancellationToken = default);

        /// <summary>Stores a system that has moved to another lifecycle state, with its verification.</summary>
        Task ApplyTransitionAsync(TestedSystem system, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<Manufacturer>> GetManufacturersAsync(
            CancellationToken cancellationToken = default);

        Task<IReadOnlyList<Product>> GetProductsAsync(
            CancellationToken cancellationToken = default);

        /// <summary>Stores a manufacturer in the library of <paramref name="scope"/>.</summary>
        Task SaveManufacturerAsync(
            Manufacturer manufacturer,
            LibraryScope scope = LibraryScope.Project,
            CancellationToken cancellationToken = default);

        /// <summary>Stores a product in the library of <paramref name="scope"/>.</summary>
        Task SaveProductAsync(
            Product product,
            LibraryScope scope = LibraryScope.Project,
            CancellationToken cancellationToken = default);

        /// <summary>The version of exactly the systems <see cref="GetMatchableAsync"/> returns for <paramref name="query"/>.</summary>
        Task<LibraryVersion> GetVersionAsync(
            LibraryQuery query, CancellationToken cancellationToken = default);

        /// <summary>Removes every demo system from every library; returns how many went.</summary>
        Task<int> DeleteDemoDataAsync(CancellationToken cancellationToken = default);

        /// <summary>Removes the archived system <paramref name="id"/>; any other state is refused.</summary>
        Task DeleteArchivedAsync(string id, CancellationToken cancellationToken = default);
    }
}
