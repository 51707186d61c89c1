using System;
using System.Globalization;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BWICCompliance.Core.Model.Project;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;

namespace BWICCompliance.Revit.Interop;

/// <summary>
/// Registers a model's project identity where it survives: on the model itself,
/// in an extensible-storage entity attached to Project Information.
/// <para>
/// Storing it on the model means there is one copy, and it goes wherever the model
/// goes. Revit copies Project Information on Save As, so every variant produced later
/// inherits the registration while the model's own CreationGUID changes.
/// </para>
/// </summary>
public sealed class RevitProjectIdentityStore : IProjectIdentityStore
{
    /// <summary>
    /// The schema GUID. Changing it orphans every registration already in the wild,
    /// so it is here and nowhere else.
    /// </summary>
    public static readonly Guid SchemaId = new("6f2a41d8-9c37-4b5e-8a10-3d7c62e94b15");

    /// <summary>
    /// Write access is Vendor-level, so only an add-in registered under this vendor id can change
    /// the entity.
    /// </summary>
    public const string VendorId = "BWIC";

    private const string FieldProjectId = "ProjectId";
    private const string FieldStampedUtc = "StampedUtc";
    private const string FieldStampedBy = "StampedBy";
    private const string FieldCreationGuid = "CreationGuid";
    private const string FieldWorksharingCentralGuid = "WorksharingCentralGuid";
    private const string FieldCloudModelGuid = "CloudModelGuid";
    private const string FieldPathName = "PathName";
    private const string FieldTitle = "Title";

    private readonly IRevitTaskRunner _runner;
    private readonly IClock _clock;
    private readonly IAppLogger _logger;

    public RevitProjectIdentityStore(IRevitTaskRunner runner, IClock clock, IAppLogger logger)
    {
        _runner = runner ?? throw new ArgumentNullException(nameof(runner));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _logger = (logger ?? throw new ArgumentNullException(nameof(logger))).ForScope("Project");
    }

    public ProjectRegistration Read()
    {
        try
        {
            RefuseToBlock(nameof(Read), nameof(ReadAsync));

            // Blocking on the result is safe only after RefuseToBlock: either this is another
            // thread, or an inline scope makes the task complete synchronously.
            return _runner.RunAsync(context => ReadFrom(Document(context))).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            // Every failure, including the refusal to block, ends as a warning and null, so
            // callers cannot tell "not registered" from "could not read".
            _logger.Warn("The project registration could not be read. " + ex.Message);
            return null;
        }
    }

    public ProjectFingerprint Fingerprint()
    {
        try
        {
            RefuseToBlock(nameof(Fingerprint), nameof(FingerprintAsync));

            return _runner.RunAsync(context => FingerprintOf(Document(context))).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            _logger.Warn("The model's identities could not be read. " + ex.Message);
            return ProjectFingerprint.None;
        }
    }

    public async Task<ProjectRegistration> ReadAsync()
    {
        try
        {
            return await _runner.RunAsync(context => ReadFrom(Document(context))).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            _logger.Warn("The project registration could not be read. " + ex.Message);
            return null;
        }
    }

    public async Task<ProjectFingerprint> FingerprintAsync()
    {
        try
        {
            return await _runner.RunAsync(context => FingerprintOf(Document(context))).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            _logger.Warn("The model's identities could not be read. " + ex.Message);
            return ProjectFingerprint.None;
        }
    }

    public async Task<ProjectRegistration> RegisterAsync(string stampedBy)
    {
        // Set inside the transaction lambda. It stays null when Stamp declines a linked or family
        // document, and Announce then logs nothing.
        ProjectRegistration written = null;

        try
        {
            await _runner.RunTransactionAsync("Register BWIC project", context =>
            {
                written = Stamp(context, stampedBy);
            }).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            _logger.Error("The project could not be registered.", ex);
            // The transaction has already been rolled back by the bridge, so nothing partial is
            // left on the model.
            return null;
        }

        Announce(written, stampedBy);
        return written;
    }

    // Read/Fingerprint/Register block the caller on the task their own work queued.
    // Called on Revit's thread without an inline scope, that work can never run: the
    // work item is enqueued, the external event is raised, and then the thread that
    // was supposed to drain it is sitting in Wait. Revit hangs with nothing in the log.
    //
    // With an inline scope open, RunAsync completes synchronously on this thread with
    // its task already finished, so none of these methods blocks.
    private void RefuseToBlock(string blocking, string awaited)
    {
        if (_runner.IsOnRevitThread && !_runner.CanRunInline)
        {
            throw new InvalidOperationException(
                "RevitProjectIdentityStore." + blocking + " was called on Revit's thread with no " +
                "inline scope, which would queue the work and then block the thread that has to run " +
                "it - Revit would hang with nothing in the log. Await " + awaited + " instead.");
        }
    }

    public ProjectRegistration Register(string stampedBy)
    {
        ProjectRegistration written = null;

        try
        {
            RefuseToBlock(nameof(Register), nameof(RegisterAsync));

            _runner.RunTransactionAsync("Register BWIC project", context =>
            {
                written = Stamp(context, stampedBy);
            }).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            _logger.Error("The project could not be registered.", ex);
            return null;
        }

        Announce(written, stampedBy);
        return written;
    }

    private ProjectRegistration Stamp(IRevitContext context, string stampedBy)
    {
        var document = Document(context);
        // Linked and family documents are never stamped; a registration belongs to a host project
        // model.
        if (document == null || document.IsLinked || document.IsFamilyDocument)
        {
            return null;
        }

        var projectInfo = document.ProjectInformation;
        if (projectInfo == null)
        {
            return null;
        }

        var fingerprint = FingerprintOf(document);
        // The id is "BWIC-" followed by a new uppercase GUID, so every stamp, including a repeat
        // on an already registered model, issues a fresh id.
        var registration = new ProjectRegistration(
            "BWIC-" + Guid.NewGuid().ToString("D").ToUpperInvariant(),
            fingerprint,
            _clock.UtcNow,
            stampedBy);

        var entity = new Entity(Schema());
        entity.Set(FieldProjectId, registration.ProjectId);
        // Stored as invariant text to whole seconds, UTC; sub-second precision is dropped, and
        // Moment parses it back.
        entity.Set(FieldStampedUtc, registration.StampedUtc.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
        entity.Set(FieldStampedBy, Safe(stampedBy));
        entity.Set(FieldCreationGuid, Safe(fingerprint.CreationGuid));
        entity.Set(FieldWorksharingCentralGuid, Safe(fingerprint.WorksharingCentralGuid));
        entity.Set(FieldCloudModelGuid, Safe(fingerprint.CloudModelGuid));
        entity.Set(FieldPathName, Safe(fingerprint.PathName));
        entity.Set(FieldTitle, Safe(fingerprint.Title));

        // SetEntity replaces any entity of this schema already on Project Information, so
        // re-registering overwrites the earlier identity.
        projectInfo.SetEntity(entity);
        return registration;
    }

    private void Announce(ProjectRegistration written, string stampedBy)
    {
        if (written != null)
        {
            _logger.Info("Registered this model as " + written.ProjectId +
                         (string.IsNullOrWhiteSpace(stampedBy) ? "." : " by " + stampedBy + "."));
        }
    }

    /// <summary>
    /// The schema, finished once per process.
    /// <para>
    /// <c>Schema.Lookup</c> before <c>Finish()</c>: nothing is lost by reusing an
    /// already registered schema - same GUID, same fields.
    /// </para>
    /// </summary>
    private static Schema Schema()
    {
        // Lookup before building: a schema with this GUID can be registered only once per session.
        var existing = Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(SchemaId);
        if (existing != null)
        {
            return existing;
        }

        var builder = new SchemaBuilder(SchemaId);
        builder.SetSchemaName("BWICComplianceProject");
        builder.SetVendorId(VendorId);
        builder.SetReadAccessLevel(AccessLevel.Public);
        builder.SetWriteAccessLevel(AccessLevel.Vendor);

        builder.AddSimpleField(FieldProjectId, typeof(string));
        builder.AddSimpleField(FieldStampedUtc, typeof(string));
        builder.AddSimpleField(FieldStampedBy, typeof(string));
        builder.AddSimpleField(FieldCreationGuid, typeof(string));
        builder.AddSimpleField(FieldWorksharingCentralGuid, typeof(string));
        builder.AddSimpleField(FieldCloudModelGuid, typeof(string));
        builder.AddSimpleField(FieldPathName, typeof(string));
        builder.AddSimpleField(FieldTitle, typeof(string));

        return builder.Finish();
    }

    private ProjectRegistration ReadFrom(Document document)
    {
        // Unlike Stamp, linked documents are read, so a link can report the registration it
        // carries.
        if (document == null || document.IsFamilyDocument)
        {
            return null;
        }

        var projectInfo = document.ProjectInformation;
        if (projectInfo == null)
        {
            return null;
        }

        var schema = Schema();

        var entity = projectInfo.GetEntity(schema);
        if (entity == null || !entity.IsValid())
        {
            return null;
        }

        // An entity without a ProjectId counts as unregistered even if other fields are filled.
        var projectId = Text(entity, schema, FieldProjectId);
        if (string.IsNullOrWhiteSpace(projectId))
        {
            return null;
        }

        var fingerprint = new ProjectFingerprint(
            Text(entity, schema, FieldCreationGuid),
            Text(entity, schema, FieldWorksharingCentralGuid),
            Text(entity, schema, FieldCloudModelGuid),
            Text(entity, schema, FieldPathName),
            Text(entity, schema, FieldTitle));

        // An unreadable or missing timestamp becomes default(DateTimeOffset) rather than failing
        // the read.
        return new ProjectRegistration(projectId, fingerprint, Moment(Text(entity, schema, FieldStampedUtc)), Text(entity, schema, FieldStampedBy));
    }

    /// <summary>
    /// Reads every identity, tolerating each independently.
    ///
    /// Every one of them can legitimately be unavailable: a non-workshared model has
    /// no central GUID, an unsaved model has no path, a model never uploaded to an
    /// ACC hub has no cloud path. One missing value must not mask the rest.
    /// </summary>
    private static ProjectFingerprint FingerprintOf(Document document)
    {
        if (document == null)
        {
            return ProjectFingerprint.None;
        }

        // Each value is wrapped separately so one throwing read leaves the others intact, as null.
        return new ProjectFingerprint(
            creationGuid: Try(() => document.CreationGUID.ToString("D")),
            worksharingCentralGuid: Try(() => document.IsWorkshared ? document.WorksharingCentralGUID.ToString("D") : null),
            cloudModelGuid: Try(() => document.IsModelInCloud ? document.GetCloudModelPath().GetModelGUID().ToString("D") : null),
            pathName: Try(() => document.PathName),
            title: Try(() => document.Title));
    }

    private static string Try(Func<string> read)
    {
        try
        {
            return read();
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Reads a field tolerantly.
    ///
    /// Returns null rather than throwing when the field does not exist in an OLDER
    /// build's schema: a newer field must never cost the older build its whole
    /// registration on one element.
    /// </summary>
    private static string Text(Entity entity, Schema schema, string field)
    {
        try
        {
            // Checked first because Entity.Get throws for a field the schema does not define.
            if (schema.GetField(field) == null)
            {
                return null;
            }

            var value = entity.Get<string>(field);
            // Blank values come back as null, so the empty strings written by Safe read back as
            // missing.
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static DateTimeOffset Moment(string text)
    {
        // AssumeUniversal treats text without an offset as UTC; AdjustToUniversal keeps the result
        // at a zero offset.
        return DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var parsed)
            ? parsed
            : default;
    }

    /// <summary>
    /// Field writes must never be null - Revit throws on a null string value rather
    /// than storing it, which would turn a missing GUID into a failed registration.
    /// </summary>
    private static string Safe(string value) => value ?? string.Empty;

    /// <summary>
    /// Null for any context that is not a RevitContext, which every caller above treats as "no
    /// document".
    /// </summary>
    private static Document Document(IRevitContext context) => (context as RevitContext)?.Document;
}
