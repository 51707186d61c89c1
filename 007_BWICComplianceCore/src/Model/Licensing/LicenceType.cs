/*
 * The kinds of licence a token may name; Unknown, at zero, is the default.
 */
namespace BWICCompliance.Core.Model.Licensing {
    /// <summary>The kind of licence.</summary>
    public enum LicenceType {
        Unknown,
        Trial,
        Project,
        Individual,
        Team,
        Business,
        Enterprise,
        MultiUser,
        Corporate
    }
}
