using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Core.Ports.Data
{
    /// <summary>
    /// A library data pack as read: what it says it is, the records it brings, and every problem
    /// found while reading it. Nothing in it is in a library yet.
    /// </summary>
    public sealed class LibraryDataPack
    {
        public LibraryDataPack(
            string packId,
            string version,
            string title,
            IReadOnlyList<Manufacturer> manufacturers,
            IReadOnlyList<Product> products,
            IReadOnlyList<TestedSystem> systems,
            IReadOnlyList<ValidationProblem> problems,
            string notes)
        {
            if (string.IsNullOrWhiteSpace(packId))
            {
                throw new ArgumentException("A data pack needs an id.", nameof(packId));
            }

            PackId = packId;
            Version = version ?? string.Empty;
            Title = title ?? string.Empty;
            // Missing lists read as empty, so a pack that brings no products is not a null to test.
            Manufacturers = manufacturers ?? Array.Empty<Manufacturer>();
            Products = products ?? Array.Empty<Product>();
            Systems = systems ?? Array.Empty<TestedSystem>();
            Problems = problems ?? Array.Empty<ValidationProblem>();
            Notes = notes;
        }

        /// <summary>The pack's own id.</summary>
        public string PackId { get; }

        /// <summary>The pack's version, as the pack states it.</summary>
        public string Version { get; }

        /// <summary>What the pack calls itself.</summary>
        public string Title { get; }

        public IReadOnlyList<Manufacturer> Manufacturers { get; }

        public IReadOnlyList<Product> Products { get; }

        public IReadOnlyList<TestedSystem> Systems { get; }

        /// <summary>Warnings found while reading; a problem that refuses the pack is thrown instead.</summary>
        public IReadOnlyList<ValidationProblem> Problems { get; }

        /// <summary>The pack's notes, or null when it has none.</summary>
        public string? Notes { get; }
    }
}
