using System;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Core.Ports.Data
{
    /// <summary>
    /// Writes one tested system as a library data pack, so it can be shared with another library.
    /// </summary>
    public interface ILibraryDataPackWriter
    {
        /// <summary>
        /// The pack's JSON for <paramref name="system"/>, with its manufacturer and products named
        /// through <paramref name="names"/>, exported by <paramref name="author"/> at
        /// <paramref name="exportedAt"/>.
        /// </summary>
        string Write(TestedSystem system, LibraryNames names, string author, DateTimeOffset exportedAt);
    }
}
