namespace BWICCompliance.Core.Ports.Platform
{
    /// <summary>
    /// Who is using the add-in, for the records it writes.
    /// </summary>
    public interface IUserContext
    {
        /// <summary>The identity recorded against changes, e.g. in the library.</summary>
        string Identity { get; }

        /// <summary>The name shown to people.</summary>
        string DisplayName { get; }
    }
}
