using BWICCompliance.Core.Model.Assessment;

namespace BWICCompliance.Core.Ports.Platform
{
    /// <summary>
    /// Reads back an assessment that was recorded to disk, for the history.
    /// </summary>
    public interface IRecordedAssessmentReader
    {
        /// <summary>
        /// The record in <paramref name="filePath"/>. Throws <see cref="System.ArgumentException"/>
        /// for a blank path and <see cref="System.InvalidOperationException"/> when the file cannot be
        /// opened or is not a record.
        /// </summary>
        RecordedAssessment Read(string filePath);
    }
}
