using System;
using System.IO;

namespace BWICCompliance.Core.Platform
{
    /// <summary>
    /// Where a record was written, and a sentence saying why it is there.
    /// </summary>
    public sealed class AuditTrailLocation
    {
        public AuditTrailLocation(string filePath, bool besideModel, string note)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("A location needs the file that was written.", nameof(filePath));
            }

            FilePath = filePath;
            Folder = Path.GetDirectoryName(filePath) ?? string.Empty;
            BesideModel = besideModel;
            Note = note ?? string.Empty;
        }

        /// <summary>The record's file.</summary>
        public string FilePath { get; }

        /// <summary>The folder the record is in.</summary>
        public string Folder { get; }

        /// <summary>
        /// True when the record sits in the model's own "BWIC Compliance" folder; false when it fell
        /// back to the user's folder.
        /// </summary>
        public bool BesideModel { get; }

        /// <summary>Where the record is kept and why, in a sentence for the person who made it.</summary>
        public string Note { get; }
    }
}
