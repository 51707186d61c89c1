namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// The Revit session as the commands see it: which document is in front, read afresh on every
    /// call, so a document switch between two reads gives two different answers.
    /// </summary>
    public interface IRevitSession
    {
        /// <summary>Whether a document is open and still valid.</summary>
        bool IsDocumentOpen { get; }

        /// <summary>
        /// The key the active project's settings and caches are filed under: a cloud model's GUID,
        /// otherwise its path, otherwise its title; null when no document is open.
        /// </summary>
        string? ActiveDocumentGuid { get; }

        /// <summary>The active document's title, or null when no document is open.</summary>
        string? ActiveDocumentTitle { get; }

        /// <summary>The active document's path (empty when it was never saved), or null when no document is open.</summary>
        string? ActiveDocumentPath { get; }

        /// <summary>Whether the active document is workshared; false when no document is open.</summary>
        bool IsWorkshared { get; }

        /// <summary>The running Revit's version number, such as "2025".</summary>
        string RevitVersion { get; }
    }
}
