namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// What work running on Revit's thread is handed. The document and view it reaches are Revit's
    /// own types, so they stay on the add-in's implementation; only the version is seen here.
    /// Nothing may keep a context past the work item it was handed to.
    /// </summary>
    public interface IRevitContext
    {
        /// <summary>The running Revit's version number, such as "2025".</summary>
        string RevitVersion { get; }
    }
}
