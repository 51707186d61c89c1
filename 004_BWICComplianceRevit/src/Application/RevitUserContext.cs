using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Revit.Application;

/// <summary>
/// Reports the current user: the Windows account until a Revit user name has been adopted.
/// </summary>
internal sealed class RevitUserContext : IUserContext
{
    private string _identity;

    public RevitUserContext()
    {
        // The Windows account name is the fallback until a Revit user name is adopted.
        _identity = global::System.Environment.UserName;
    }

    public string Identity { get { return _identity; } }

    /// <summary>
    /// Display name and identity are always the same value.
    /// </summary>
    public string DisplayName { get { return _identity; } }

    /// <summary>
    /// Adopts the Revit user name as the identity.
    ///
    /// Only overwrites with a non-empty value, so an empty user name never blanks the
    /// identity; until then it stays <see cref="System.Environment.UserName"/>.
    /// </summary>
    public bool TryAdoptRevitUsername(string revitUsername)
    {
        if (string.IsNullOrWhiteSpace(revitUsername))
        {
            return false;
        }

        _identity = revitUsername;
        return true;
    }
}
