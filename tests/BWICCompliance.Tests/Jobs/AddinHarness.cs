using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Modelling;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Platform;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.Revit.Application;
using BWICCompliance.Revit.Commands;
using BWICCompliance.UI.Services;
using BWICCompliance.UI.ViewModels;
using BWICCompliance.Revit.Interop;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BWICCompliance.Tests.Jobs;

/// <summary>
/// Tests that use <see cref="AddinHarness"/> point HOME/XDG at their own folder, which is process-wide, so they run
/// one at a time and after the parallel tests.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class AddinCollection
{
    public const string Name = "Addin";
}

/// <summary>
/// The add-in as Revit starts it (BwicApplication.Start, without the ribbon and the licence refresh): a temp user-data
/// folder, the provider <see cref="AddinBootstrapper.Build"/> makes for a stand-in Revit 2025 session, and a model file
/// opened as the active document through the session's own events.
/// </summary>
internal sealed class AddinHarness : IDisposable
{
    private static readonly string[] Variables = { "HOME", "XDG_DATA_HOME", "XDG_CONFIG_HOME", "LOCALAPPDATA", "APPDATA" };
    private readonly Dictionary<string, string?> _saved = new();

    public AddinHarness()
    {
        Root = Path.Combine(Path.GetTempPath(), "bwic-job-" + Guid.NewGuid().ToString("N"));
        // AddinPaths reads the special folders afresh on every call, so pointing them here before Build is enough.
        foreach (var name in Variables)
        {
            _saved[name] = Environment.GetEnvironmentVariable(name);
        }
        Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(Path.Combine(Root, "home")).FullName);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Root, "data")).FullName);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Root, "config")).FullName);
        Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(Root, "data"));
        Environment.SetEnvironmentVariable("APPDATA", Path.Combine(Root, "config"));

        AddinPaths.EnsureUserDirectories();
        Controlled = new UIControlledApplication("2025");
        Logger = new Core.Platform.RollingFileLogger(AddinPaths.LogFilePath(Controlled.ControlledApplication.VersionNumber), true);
        Services = AddinBootstrapper.Build(Controlled, Logger);
        Ui = new UIApplication(Controlled.Application);
    }

    /// <summary>The temp folder standing in for the user's profile.</summary>
    public string Root { get; }

    /// <summary>%LOCALAPPDATA%\BWICCompliance under <see cref="Root"/>.</summary>
    public string UserDataDirectory => AddinPaths.UserDataDirectory;

    /// <summary>The shipped rulesets folder (beside the add-in DLL).</summary>
    public string RulesetDirectory => AddinPaths.RulesetDirectory;

    /// <summary>The shipped advice folder (beside the add-in DLL).</summary>
    public string AdviceDirectory => AddinPaths.AdviceDirectory;

    public UIControlledApplication Controlled { get; }
    public UIApplication Ui { get; }
    public IAppLogger Logger { get; }
    public ServiceProvider Services { get; }

    /// <summary>The active document; null before <see cref="Open"/>.</summary>
    public Document? Document => Ui.ActiveUIDocument?.Document;

    /// <summary>The log file the add-in writes to.</summary>
    public string LogFile => AddinPaths.LogFilePath(Controlled.ControlledApplication.VersionNumber);

    /// <summary>
    /// A model file copied to the test output's Models folder: tests/BWICCompliance.Tests/Models or examples/models.
    /// </summary>
    public static string Model(string fileName) => Path.Combine(AppContext.BaseDirectory, "Models", fileName);

    /// <summary>Opens the model file as the active document (DocumentOpened, then ViewActivated, as Revit raises them).</summary>
    public Document Open(string modelPath) => Ui.OpenAndActivateDocument(modelPath).Document;

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>
    /// What BwicCommandBase wraps ExecuteCore in: IRevitTaskRunner work runs inline on this (Revit's) thread.
    /// </summary>
    public IDisposable Inline() => Get<RevitExternalEventBridge>().EnterInlineScope(Ui);

    /// <summary>
    /// As Revit does while a window awaits work raised outside a command: runs the external events until it is done,
    /// staying on Revit's thread (the one the add-in started on) as the window's dispatcher would.
    /// </summary>
    public void Pump(Task task)
    {
        for (int i = 0; i < 500 && !task.IsCompleted; i++)
        {
            ExternalEvent.RunPending(Ui);
            if (!task.IsCompleted) Thread.Sleep(10);
        }
        task.WaitAsync(TimeSpan.FromSeconds(5)).GetAwaiter().GetResult();
    }

    /// <inheritdoc cref="Pump(Task)"/>
    public T Pump<T>(Task<T> task)
    {
        Pump((Task)task);
        return task.Result;
    }

    /// <summary>As Revit does when a command runs: the command data for this session.</summary>
    public ExternalCommandData CommandData => new(Ui);

    /// <summary>
    /// Scan Model on the active document behind the licence gate, in ScanModelCommand's order: the setup window's choice
    /// (the remembered scope, changed by <paramref name="choose"/> as a user would) saved, the scan cached, the compliance
    /// check run and its run cached for the dashboard. DashboardWindowHost.Refresh and the scan window need WPF and are
    /// left to the caller.
    /// </summary>
    public ComplianceCheckAttempt Scan(Action<ScanSetupViewModel>? choose = null)
    {
        using var inline = Inline();
        string projectId = Get<IRevitSession>().ActiveDocumentGuid!;
        var store = Get<IProjectSettingsStore>();
        var intersection = store.LoadIntersectionSettings(projectId);
        var setup = new ScanSetupViewModel(Get<IScanScopeProvider>().OfferAsync(default).GetAwaiter().GetResult(), store.LoadScanScope(projectId), intersection);
        choose?.Invoke(setup);
        var settings = setup.ToSettings();
        store.SaveScanScope(projectId, settings);
        if (setup.ApplyServiceCategories(intersection)) store.SaveIntersectionSettings(projectId, intersection);

        var result = Get<ModelScanService>().ScanAsync(projectId, new CollectingProgressReporter(), settings).GetAwaiter().GetResult();
        Get<ScanResultCache>().Store(projectId, result);
        var check = ComplianceCheckRunner.Run(Services, result, Logger);
        if (check.Run is not null)
        {
            Get<ComplianceRunCache>().Store(projectId, check.Run.Assessed, check.Run.Names, check.Run.Context, check.Run.StoredUtc);
        }
        return check;
    }

    /// <summary>
    /// A command's body (ExecuteCore) as BwicCommandBase.Execute runs it past the gate, in the inline scope, with what its
    /// dialogs printed; what the body throws is rethrown as itself.
    /// </summary>
    public (Result Result, string Shown) Execute<TCommand>() where TCommand : new()
    {
        var console = Console.Out;
        var shown = new StringWriter();
        Console.SetOut(shown);
        try
        {
            using var inline = Inline();
            var body = typeof(TCommand).GetMethod("ExecuteCore", BindingFlags.Instance | BindingFlags.NonPublic)!;
            return ((Result)body.Invoke(new TCommand(), new object[] { CommandData, Services, Logger })!, shown.ToString());
        }
        catch (TargetInvocationException ex) when (ex.InnerException is not null)
        {
            throw ex.InnerException;
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    /// <summary>A verified collar in the company library for uPVC soil pipes through concrete floors (BW-05 in small.json).</summary>
    public TestedSystem SeedCollar() => VerifyInCompanyLibrary(SoilPipeCollar(),
        new Manufacturer("MFR-ACME", "Acme Seals", "GB", null!, false),
        new Product("P-PC110", "MFR-ACME", "Pipe collar", "PC-110", "Collar", null!, false));

    /// <summary>A verified wrap in the company library for insulated copper pipes up to 54 mm through EI 60 blockwork walls (BW-01).</summary>
    public TestedSystem SeedCopperPipeWrap() => VerifyInCompanyLibrary(CopperPipeWrap(),
        new Manufacturer("MFR-1", "Acme Seals", "GB", null!, true), null);

    /// <summary>A tested collar for uPVC pipes through concrete floors, as a user enters it in the company library.</summary>
    private static TestedSystem SoilPipeCollar() => new(
        "TS-ACME-PC110", "MFR-ACME", "Collar for plastic pipes in concrete floors", EvidenceBasis.Tested,
        LifecycleState.Draft, 1, "ACME-PC-110", "EI 120-U/U", DataProvenance.Manual, null!, new[] { "P-PC110" },
        new[] { new HostSpec("H1", HostKind.Floor, HostMaterialFamily.Concrete, RigidityClass.Rigid, BoundedSpec.Create(150, 300), "EI 120", null!) },
        new[] { new ServiceSpec("S1", ServiceType.Pipe, ServiceMaterial.UPvc, ServiceFormFactor.Circular, BoundedSpec.Create(32, 160),
            BoundedSpec.Unbounded, BoundedSpec.Unbounded, BoundedSpec.Unbounded, 1,
            new[] { new InsulationSpecRule("I1", InsulationRequirement.NotPermitted, null, BoundedSpec.Unbounded, InsulationContinuity.Unknown, null!) }, "PVC-U", null!, BoundedSpec.Unbounded) },
        new OpeningSpec(OpeningShape.Circular, BoundedSpec.Unbounded, BoundedSpec.Unbounded, BoundedSpec.Create(50, 250),
            BoundedSpec.Create(0, 60), null, null!),
        Array.Empty<InstallationRequirement>(),
        new[] { new EvidenceDocument("E1", "Fire resistance test report PC-110", EvidenceDocumentType.TestReport, "TR-2024-110", "A",
            null, "Test House", null!, null!, null, null!, null!, null!, false) },
        null!, LibraryScope.Company, null, null, false, null!);

    /// <summary>A wrap for insulated copper pipes of 15 to 54 mm in EI 60 blockwork walls, as a user enters it.</summary>
    private static TestedSystem CopperPipeWrap() => new(
        "SYS-WR-54", "MFR-1", "Wrap for insulated copper pipes in blockwork walls", EvidenceBasis.Tested, LifecycleState.Draft, 1,
        "WR-54", "EI 60", DataProvenance.Manual, "Reviewer", null,
        new[] { new HostSpec("H1", HostKind.Wall, HostMaterialFamily.Masonry, RigidityClass.Rigid, BoundedSpec.Create(100, null), "EI 60", null) },
        new[]
        {
            new ServiceSpec("S1", ServiceType.Pipe, ServiceMaterial.Copper, ServiceFormFactor.Circular,
                BoundedSpec.Create(15, 54), BoundedSpec.Unbounded, BoundedSpec.Unbounded, BoundedSpec.Unbounded, 1,
                new[] { new InsulationSpecRule("I1", InsulationRequirement.Permitted, InsulationKind.Phenolic, BoundedSpec.Unbounded,
                    InsulationContinuity.ContinuousThroughOpening, null) },
                null, null, BoundedSpec.Unbounded),
        },
        new OpeningSpec(OpeningShape.Circular, BoundedSpec.Unbounded, BoundedSpec.Unbounded, BoundedSpec.UpTo(150),
            BoundedSpec.Create(0, 60), null, null),
        null,
        new[] { new EvidenceDocument("D1", "Test report", EvidenceDocumentType.TestReport, "TR-054", "A", null, "Test house",
            null, null, null, null, null, null, false) },
        null, LibraryScope.Company, null, null, false, null);

    /// <summary>
    /// As the Tested Details Library does it: the manufacturer (and product) saved, the draft saved, submitted, approved
    /// (blocking, as commands do on Revit's thread); the verified system read back.
    /// </summary>
    private TestedSystem VerifyInCompanyLibrary(TestedSystem draft, Manufacturer manufacturer, Product? product)
    {
        var repository = Get<ITestedSystemRepository>();
        repository.SaveManufacturerAsync(manufacturer, LibraryScope.Company).GetAwaiter().GetResult();
        if (product is not null) repository.SaveProductAsync(product, LibraryScope.Company).GetAwaiter().GetResult();
        repository.SaveDraftAsync(draft).GetAwaiter().GetResult();
        Assert.True(LibraryActions.Evaluate(LibraryAction.SubmitForReview, draft).IsAvailable);
        var pending = Moved(draft, LifecycleState.PendingReview, null);
        repository.ApplyTransitionAsync(pending).GetAwaiter().GetResult();
        Assert.True(LibraryActions.Evaluate(LibraryAction.Approve, pending).IsAvailable);
        var approval = new VerificationRecord("V1", Get<IUserContext>().Identity, VerificationDecision.Approved,
            Get<IClock>().UtcNow, TestedSystemHash.Compute(pending), null!);
        repository.ApplyTransitionAsync(Moved(pending, LifecycleState.Verified, approval)).GetAwaiter().GetResult();
        return repository.GetByIdAsync(draft.Id).GetAwaiter().GetResult()!;
    }

    private static TestedSystem Moved(TestedSystem s, LifecycleState state, VerificationRecord? verification) => new(
        s.Id, s.ManufacturerId, s.Title, s.EvidenceBasis, state, s.Revision, s.SystemReference, s.Classification,
        s.DataProvenance, s.VerifiedBy, s.ProductIds, s.HostSpecs, s.ServiceSpecs, s.OpeningSpec, s.InstallationRequirements,
        s.Evidence, verification!, s.Scope, s.ValidFrom, s.ValidTo, s.IsMasterLock, s.Notes, s.SupersedesId);

    public void Dispose()
    {
        // As BwicApplication.OnShutdown: the bridge, then the session, then the provider.
        try
        {
            Ui.CloseActiveDocument();
            Services.GetService<RevitExternalEventBridge>()?.Dispose();
            Services.GetService<RevitSession>()?.Dispose();
            Services.Dispose();
        }
        finally
        {
            foreach (var (name, value) in _saved)
            {
                Environment.SetEnvironmentVariable(name, value);
            }
            try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}

/// <summary>A dialog service for a job that asks the user nothing: info and warnings pass, confirmations decline, pickers cancel.</summary>
internal sealed class NoDialogs : IDialogService
{
    public Task ShowInfoAsync(string title, string message) => Task.CompletedTask;
    public Task ShowWarningAsync(string title, string message) => Task.CompletedTask;
    public Task<bool> ConfirmAsync(string title, string message, string acceptText, string cancelText) => Task.FromResult(false);
    public Task<string?> PickSaveFileAsync(string title, string filter, string defaultFileName) => Task.FromResult<string?>(null);
    public Task<string?> PickOpenFileAsync(string title, string filter) => Task.FromResult<string?>(null);
}
