namespace BWICCompliance.Core.Ports.Data
{
    /// <summary>
    /// Reads a library data pack: manufacturers, products and tested systems shared as one file.
    /// </summary>
    public interface ILibraryDataPackReader
    {
        /// <summary>
        /// The pack in <paramref name="json"/>; <paramref name="source"/> names it in messages.
        /// Throws <see cref="System.InvalidOperationException"/> when the pack is refused as a whole.
        /// </summary>
        LibraryDataPack Read(string json, string source);
    }
}
