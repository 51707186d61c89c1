using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Library;

namespace BWICCompliance.Core.Ports.Data
{
    /// <summary>
    /// Which tested systems a project reads from the library: the scopes it draws on, and what it
    /// refuses. A fresh query reads every scope, without demo data, from any manufacturer.
    /// </summary>
    public sealed class LibraryQuery
    {
        /// <summary>
        /// The scopes read, from the authoritative library to the most local overlay. A later scope
        /// wins when two hold a record with the same id.
        /// </summary>
        public IReadOnlyList<LibraryScope> ScopeChain { get; set; } =
            new[] { LibraryScope.Global, LibraryScope.Company, LibraryScope.Project };

        /// <summary>Whether demo records are read. Off unless a project asks for them.</summary>
        public bool IncludeDemoData { get; set; }

        /// <summary>The weakest evidence the project accepts for matching, or null to accept any.</summary>
        public EvidenceBasis? MinimumEvidenceBasis { get; set; }

        /// <summary>The manufacturers the project accepts; empty accepts every manufacturer.</summary>
        public IReadOnlyList<string> ApprovedManufacturerIds { get; set; } = Array.Empty<string>();
    }
}
