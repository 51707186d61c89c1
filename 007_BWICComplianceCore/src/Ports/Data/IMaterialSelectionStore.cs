namespace BWICCompliance.Core.Ports.Data
{
    /// <summary>
    /// Keeps the material answers of Map Materials in a file the person chooses, so the choosing
    /// can be stopped and carried on with later, or taken to another model.
    /// </summary>
    public interface IMaterialSelectionStore
    {
        /// <summary>Writes <paramref name="selection"/> to <paramref name="path"/>, replacing what is there.</summary>
        void Write(string path, MaterialSelectionFile selection);

        /// <summary>
        /// The selection saved in <paramref name="path"/>, or null when the file is missing, is not
        /// a saved selection, or cannot be read.
        /// </summary>
        MaterialSelectionFile? Read(string path);
    }
}
