using System.Threading.Tasks;
using BWICCompliance.Core.Model.Project;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// The project's registration, stamped into the model itself, and the model's own identities it
    /// is checked against. None of these throws: a failure is logged and read as no answer. The
    /// blocking forms will not block on Revit's thread, where the work could never run; await the
    /// asynchronous forms there.
    /// </summary>
    public interface IProjectIdentityStore
    {
        /// <summary>The registration stamped in the active model, or null when it has none or it could not be read.</summary>
        ProjectRegistration Read();

        /// <summary>The identities the active model carries now, or <see cref="ProjectFingerprint.None"/> when they could not be read.</summary>
        ProjectFingerprint Fingerprint();

        /// <summary>Stamps a new registration by <paramref name="stampedBy"/> into the active model; null when it could not.</summary>
        ProjectRegistration Register(string stampedBy);

        /// <inheritdoc cref="Read"/>
        Task<ProjectRegistration> ReadAsync();

        /// <inheritdoc cref="Fingerprint"/>
        Task<ProjectFingerprint> FingerprintAsync();

        /// <inheritdoc cref="Register"/>
        Task<ProjectRegistration> RegisterAsync(string stampedBy);
    }
}
