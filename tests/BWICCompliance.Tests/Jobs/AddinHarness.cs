using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Platform;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using BWICCompliance.Revit.Application;
using BWICCompliance.Revit.Commands;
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
