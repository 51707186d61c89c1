using System;
using System.Threading.Tasks;
using BWICCompliance.Core.Model.Project;
using BWICCompliance.Core.Ports.Revit;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// What this project is actually registered as — read once per run, from whichever adapter
    /// the host supplies.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The registration and its fallback to <see cref="Unregistered"/> live here, in the seat
    /// every host shares, and are testable with a fake.
    /// </para>
    /// <para>
    /// <b>One reading per run.</b> <see cref="Read"/> returns a value, and the plans are built
    /// from it — they do not ask again.  A register completed mid-studio therefore lands on the
    /// <i>next</i> run, not half of this one.
    /// </para>
    /// </remarks>
    public sealed class LicenceSubject
    {
        /// <summary>Not registered — the safe baseline every host falls back to.</summary>
        public static LicenceSubject Unregistered { get; } = new LicenceSubject(null, ProjectRecognition.NotRegistered, null);

        /// <summary>
        /// Private, so a subject comes only from Unregistered or from a reading. Any ProjectId held
        /// here was taken from a stored registration.
        /// </summary>
        private LicenceSubject(string projectId, ProjectRecognition recognition, string caveat)
        {
            ProjectId = projectId;
            Recognition = recognition;
            Caveat = caveat;
        }

        /// <summary>The project's licence identity, or null when it is not registered.</summary>
        public string ProjectId { get; }

        /// <summary>How the stored registration compares with the file opened now.</summary>
        public ProjectRecognition Recognition { get; }

        /// <summary>A sentence the result notes carry, or null when recognition needs none.</summary>
        public string Caveat { get; }

        /// <summary>True when a register is stored for this project.</summary>
        public bool IsRegistered => ProjectId != null;

        /// <summary>
        /// Reads the subject from the adapter the host supplies.
        /// </summary>
        public static LicenceSubject Read(IProjectIdentityStore store)
        {
            // A host with no identity adapter counts as unregistered rather than failing. This
            // keeps the run going.
            if (store == null)
            {
                return Unregistered;
            }

            // A null registration means nothing is stored for this project. That is a normal
            // state, not an error.
            var registration = store.Read();
            if (registration == null)
            {
                return Unregistered;
            }

            // The fingerprint is asked for only once a registration exists. An unregistered
            // project never pays for reading the file's identity.
            var recognition = ProjectIdentityCheck.Recognise(registration, store.Fingerprint());
            return new LicenceSubject(registration.ProjectId, recognition, ProjectIdentityCheck.Caveat(recognition));
        }

        /// <summary>
        /// Reads the subject through the asynchronous port.
        /// </summary>
        public static async Task<LicenceSubject> ReadAsync(IProjectIdentityStore store)
        {
            if (store == null)
            {
                return Unregistered;
            }

            var registration = await store.ReadAsync();
            if (registration == null)
            {
                return Unregistered;
            }

            // Awaited only after the registration came back non-null, for the same reason as the
            // synchronous path. The two reads run one after the other, not concurrently.
            var fingerprint = await store.FingerprintAsync();
            var recognition = ProjectIdentityCheck.Recognise(registration, fingerprint);
            return new LicenceSubject(registration.ProjectId, recognition, ProjectIdentityCheck.Caveat(recognition));
        }

        /// <summary>
        /// Reads through the port, falling back to <see cref="Unregistered"/> on any failure —
        /// because the seat's rule is that the job's outputs are produced <i>even if</i> identity
        /// cannot be read.  <paramref name="onFailure"/> is where a host says why.
        /// </summary>
        public static async Task<LicenceSubject> ReadSafelyAsync(IProjectIdentityStore store, Action<string> onFailure = null)
        {
            // Covers both awaited port calls, so a fault in either the registration read or the
            // fingerprint read falls back to Unregistered.
            try
            {
                return await ReadAsync(store);
            }
            catch (Exception ex)
            {
                // Only exceptions from the reading are caught here. One thrown by onFailure itself
                // propagates to the caller.
                onFailure?.Invoke($"The project registration could not be read: {ex.Message}");
                return Unregistered;
            }
        }

        /// <summary>
        /// Reads, falling back to <see cref="Unregistered"/> on any failure — the synchronous
        /// twin of <see cref="ReadSafelyAsync"/>, because the same rule applies on both paths.
        /// A Revit host reads on the API thread and may call this; only a path with no synchronous
        /// route to the Document is obliged to await.
        /// </summary>
        public static LicenceSubject ReadSafely(IProjectIdentityStore store, Action<string> onFailure = null)
        {
            try
            {
                // Same fallback as ReadSafelyAsync. Any exception from Read, Recognise or Caveat
                // gives Unregistered.
                return Read(store);
            }
            catch (Exception ex)
            {
                // onFailure is optional. When null, the failure is swallowed and only the
                // Unregistered result shows it.
                onFailure?.Invoke($"The project registration could not be read: {ex.Message}");
                return Unregistered;
            }
        }
    }
}
