/*
 * Builds the add-in's dependency-injection container from the Revit controlled application and a
 * logger, then wires document events to clear the geometry caches. Most services are registered as
 * singleton factory lambdas, so each one is created lazily the first time it is resolved. The
 * version adapter, session, event bridge and user context are instead created eagerly and
 * registered as instances. Several interfaces are registered as aliases that resolve one concrete
 * singleton, so those interfaces share that object's state. After the provider is built with
 * validation, handlers on the session's document-closed and active-document-changed events clear
 * the geometry, model source and scan result caches.
 */
using System;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Ports.Rules;
using BWICCompliance.Core.Services;
using BWICCompliance.Database.Persistence;
using BWICCompliance.Database.Serialisation;
using BWICCompliance.Database.Settings;
using BWICCompliance.Revit.Extraction;
using BWICCompliance.Revit.Interop;
using BWICCompliance.Revit.Licensing;
using BWICCompliance.Revit.Versioning;
using BWICCompliance.Rules.Advice;
using BWICCompliance.Rules.Matching;
using BWICCompliance.Rules.Serialisation;
using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Application;

internal static class AddinBootstrapper
{
    /// <summary>
    /// The caller owns the returned provider. Disposing it disposes the singletons the container
    /// itself created, but not the instances passed in ready-made.
    /// </summary>
    public static ServiceProvider Build(UIControlledApplication controlledApplication, IAppLogger logger)
    {
        // Both arguments are checked before anything is registered, because the logger is
        // registered as an instance and is also handed directly to the objects built eagerly
        // below.
        if (controlledApplication == null)
            throw new ArgumentNullException(nameof(controlledApplication));
        if (logger == null)
            throw new ArgumentNullException(nameof(logger));

        ServiceCollection services = new ServiceCollection();
        services.AddSingleton<IAppLogger>(logger);
        services.AddSingleton<IClock>(SystemClock.Instance);

        // The usage consumer, telemetry sink and entitlement reader below all cast this service
        // back to RaldaLiaLicenseService, so registering any other ILicenseService implementation
        // here would make those resolutions throw InvalidCastException.
        services.AddSingleton<ILicenseService>(sp => new RaldaLiaLicenseService(sp.GetRequiredService<IAppLogger>(), BwicApplication.PluginVersion));
        // EntitlementService receives a delegate rather than licence data, so the licence is read
        // whenever the service invokes it, not at registration time.
        services.AddSingleton<EntitlementService>(sp => new EntitlementService(
            () => ((RaldaLiaLicenseService)sp.GetRequiredService<ILicenseService>()).Read(),
            sp.GetRequiredService<IClock>()));
        // Both interfaces forward to the one EntitlementService singleton, so entitlement checks
        // and licence identity come from the same object.
        services.AddSingleton<IEntitlementService>(sp => sp.GetRequiredService<EntitlementService>());
        services.AddSingleton<ILicenceIdentity>(sp => sp.GetRequiredService<EntitlementService>());
        services.AddSingleton<IUsageConsumer>(sp => new RaldaLiaUsageConsumer(
            (RaldaLiaLicenseService)sp.GetRequiredService<ILicenseService>(),
            sp.GetRequiredService<IAppLogger>()));
        // MeteredUsage combines the entitlement service with the usage consumer, and both resolve
        // to singletons backed by the same licence service instance.
        services.AddSingleton<MeteredUsage>(sp => new MeteredUsage(
            sp.GetRequiredService<IEntitlementService>(),
            sp.GetRequiredService<IUsageConsumer>(),
            sp.GetRequiredService<IAppLogger>()));

        services.AddSingleton<ITelemetryConsentStore>(sp => new FileTelemetryConsentStore(sp.GetRequiredService<IAppLogger>()));
        services.AddSingleton<ITelemetrySink>(sp => new RaldaLiaTelemetrySink(
            (RaldaLiaLicenseService)sp.GetRequiredService<ILicenseService>(),
            sp.GetRequiredService<IAppLogger>()));
        // Consent is supplied as a delegate that calls Load on the consent store, so the store is
        // read whenever the recorder invokes it rather than once at construction.
        services.AddSingleton<TelemetryRecorder>(sp => new TelemetryRecorder(
            sp.GetRequiredService<ITelemetrySink>(),
            sp.GetRequiredService<IClock>(),
            () => sp.GetRequiredService<ITelemetryConsentStore>().Load(),
            sp.GetRequiredService<IAppLogger>()));

        // The adapter is built before the container exists and registered under the variable's
        // declared type, IRevitVersionAdapter. The later GetRequiredService<IRevitVersionAdapter>
        // calls depend on that inferred type.
        IRevitVersionAdapter versionAdapter = RevitVersionAdapterFactory.Create(controlledApplication.ControlledApplication, logger);
        services.AddSingleton(versionAdapter);

        // The session is registered both as IRevitSession and as its concrete type, so both
        // resolve this same instance. The local variable is kept because the event subscriptions
        // at the end of Build need it.
        RevitSession session = new RevitSession(controlledApplication, logger);
        services.AddSingleton<IRevitSession>(session);
        services.AddSingleton(session);

        // The bridge is the IRevitTaskRunner passed to the Revit-facing services below.
        // Registering it as an instance means one bridge serves all of them.
        RevitExternalEventBridge bridge = new RevitExternalEventBridge(logger);
        services.AddSingleton<IRevitTaskRunner>(bridge);
        services.AddSingleton(bridge);

        // The user context is created once at load time, so every resolution of IUserContext,
        // including the one made when the library opens, sees this instance.
        RevitUserContext launchingUser = new RevitUserContext();
        services.AddSingleton<IUserContext>(launchingUser);
        services.AddSingleton(launchingUser);

        services.AddSingleton<IProjectIdentityStore>(sp => new RevitProjectIdentityStore(
            sp.GetRequiredService<IRevitTaskRunner>(),
            sp.GetRequiredService<IClock>(),
            sp.GetRequiredService<IAppLogger>()));

        // Project settings are kept as JSON under the user data directory.
        services.AddSingleton<IProjectSettingsStore>(sp => new JsonProjectSettingsStore(AddinPaths.UserDataDirectory, sp.GetRequiredService<IAppLogger>()));

        services.AddSingleton<ICandidateElementProvider>(sp => new RevitCandidateProvider(
            sp.GetRequiredService<IRevitTaskRunner>(),
            sp.GetRequiredService<IRevitVersionAdapter>(),
            sp.GetRequiredService<IAppLogger>()));

        // These are built through their constructors by the container. GeometryService,
        // ModelSourceRegistry and the scan result cache are the objects cleared when the document
        // changes.
        services.AddSingleton<BwicDetectionService>();
        services.AddSingleton<GeometryService>();
        // One ModelSourceRegistry is shared by the model source provider, material survey, MEP
        // candidate, host, intersection, proximity and selector services.
        services.AddSingleton<ModelSourceRegistry>();
        services.AddSingleton<IModelSourceProvider>(sp => new RevitModelSourceProvider(
            sp.GetRequiredService<IRevitTaskRunner>(),
            sp.GetRequiredService<ModelSourceRegistry>(),
            sp.GetRequiredService<IAppLogger>()));
        services.AddSingleton<IScanScopeProvider>(sp => new RevitScanScopeProvider(
            sp.GetRequiredService<IRevitTaskRunner>(),
            sp.GetRequiredService<IProjectSettingsStore>(),
            sp.GetRequiredService<IRevitSession>(),
            sp.GetRequiredService<IAppLogger>()));

        services.AddSingleton<IMaterialSelectionStore>(sp => new JsonMaterialSelectionStore(sp.GetRequiredService<IAppLogger>()));
        services.AddSingleton<IMaterialSurveyProvider>(sp => new RevitMaterialSurveyProvider(
            sp.GetRequiredService<IRevitTaskRunner>(),
            sp.GetRequiredService<IRevitVersionAdapter>(),
            sp.GetRequiredService<ModelSourceRegistry>(),
            sp.GetRequiredService<IModelSourceProvider>(),
            sp.GetRequiredService<IAppLogger>()));
        services.AddSingleton<IPackageParameterBinder>(sp => new RevitPackageParameterBinder(
            sp.GetRequiredService<IRevitTaskRunner>(),
            sp.GetRequiredService<IAppLogger>()));

        services.AddSingleton<IPackageWriter>(sp => new RevitPackageWriter(
            sp.GetRequiredService<IRevitTaskRunner>(),
            sp.GetRequiredService<IRevitVersionAdapter>(),
            sp.GetRequiredService<IAppLogger>()));

        services.AddSingleton<IMepCandidateProvider>(sp => new MepCandidateProvider(
            sp.GetRequiredService<IRevitTaskRunner>(),
            sp.GetRequiredService<IRevitVersionAdapter>(),
            sp.GetRequiredService<ModelSourceRegistry>(),
            sp.GetRequiredService<IAppLogger>()));
        // The unsearched-element interface is served by casting the MEP candidate singleton, so
        // both interfaces share one MepCandidateProvider. Registering a different
        // IMepCandidateProvider implementation would make this resolution throw
        // InvalidCastException.
        services.AddSingleton<IUnsearchedElementProvider>(sp => (MepCandidateProvider)sp.GetRequiredService<IMepCandidateProvider>());
        services.AddSingleton<IHostResolver>(sp => new RevitHostResolver(
            sp.GetRequiredService<IRevitTaskRunner>(),
            sp.GetRequiredService<IRevitVersionAdapter>(),
            sp.GetRequiredService<ModelSourceRegistry>(),
            sp.GetRequiredService<GeometryService>(),
            sp.GetRequiredService<IAppLogger>()));
        services.AddSingleton<IIntersectionTester>(sp => new RevitIntersectionTester(
            sp.GetRequiredService<IRevitTaskRunner>(),
            sp.GetRequiredService<IRevitVersionAdapter>(),
            sp.GetRequiredService<ModelSourceRegistry>(),
            sp.GetRequiredService<GeometryService>(),
            sp.GetRequiredService<IAppLogger>()));
        services.AddSingleton<IProximityMeasurer>(sp => new RevitProximityMeasurer(
            sp.GetRequiredService<IRevitTaskRunner>(),
            sp.GetRequiredService<IRevitVersionAdapter>(),
            sp.GetRequiredService<ModelSourceRegistry>(),
            sp.GetRequiredService<GeometryService>(),
            sp.GetRequiredService<IAppLogger>()));
        // Of the caches registered here, only ScanResultCache is cleared on document changes. The
        // compliance run and parameter write caches are not touched by InvalidateGeometrySources.
        services.AddSingleton<ModelScanService>();
        services.AddSingleton<ScanResultCache>();
        services.AddSingleton<ComplianceRunCache>();
        services.AddSingleton<ParameterWriteCache>();

        services.AddSingleton<IRecordedAssessmentReader, JsonAuditTrailReader>();
        services.AddSingleton<IParameterWriter>(sp => new RevitParameterWriter(
            sp.GetRequiredService<IRevitTaskRunner>(),
            sp.GetRequiredService<IRevitVersionAdapter>(),
            sp.GetRequiredService<IAppLogger>()));

        services.AddSingleton<IElementSelector>(sp => new RevitElementSelector(
            sp.GetRequiredService<IRevitTaskRunner>(),
            sp.GetRequiredService<IRevitVersionAdapter>(),
            sp.GetRequiredService<ModelSourceRegistry>(),
            sp.GetRequiredService<IAppLogger>()));

        // OpenLibrary runs on the first resolution of the repository, not during Build.
        // Missing-file or access errors therefore surface when the library is first used.
        services.AddSingleton<ITestedSystemRepository>(static sp => OpenLibrary(sp));

        services.AddSingleton<BWICCompliance.UI.Services.IDialogService>(_ => new BWICCompliance.UI.Services.WpfDialogService(null));

        services.AddSingleton<ILibraryDataPackReader, JsonLibraryDataPackReader>();
        services.AddSingleton<ILibraryDataPackWriter, JsonLibraryDataPackWriter>();

        // The ruleset and advice files are read from fixed folders given by AddinPaths.
        services.AddSingleton<IRulesetProvider>(sp => new JsonRulesetProvider(AddinPaths.RulesetDirectory, sp.GetRequiredService<IAppLogger>()));
        // A failed read is only logged as a warning, and the returned catalogue is still
        // registered. Compliance runs therefore carry causes without suggested actions, rather
        // than failing to resolve the service.
        services.AddSingleton<AdviceCatalogue>(sp =>
        {
            AdviceCatalogue catalogue = AdviceCatalogue.FromDirectory(AddinPaths.AdviceDirectory, out string failure);
            if (failure != null)
                sp.GetRequiredService<IAppLogger>().Warn("The advice catalogue could not be read, so compliance results will carry causes but no suggested actions. " + failure);
            return catalogue;
        });
        // The engine is registered by concrete type and aliased to its interface, so
        // ComplianceAssessmentRun and any IComplianceRuleEngine consumer share one instance.
        services.AddSingleton<ComplianceRuleEngine>();
        services.AddSingleton<IComplianceRuleEngine>(sp => sp.GetRequiredService<ComplianceRuleEngine>());
        services.AddSingleton<RouteToComplianceEngine>(sp => new RouteToComplianceEngine(sp.GetRequiredService<AdviceCatalogue>()));
        services.AddSingleton<ComplianceAssessmentRun>(sp => new ComplianceAssessmentRun(
            sp.GetRequiredService<ComplianceRuleEngine>(),
            sp.GetRequiredService<RouteToComplianceEngine>(),
            sp.GetRequiredService<IAppLogger>()));

        // ValidateOnBuild checks here that every constructor-built service can have its
        // dependencies resolved, so a missing registration throws from Build; factory lambdas are
        // not run by this check. ValidateScopes stops scoped services being resolved from the root
        // provider.
        ServiceProvider provider = services.BuildServiceProvider(new ServiceProviderOptions
        {
            ValidateOnBuild = true,
            ValidateScopes = true
        });

        // A document switch or close leaves the geometry services holding references to the
        // previous document. Discard the cached snapshots so the next pass starts afresh.
        session.DocumentClosed += (_, _) => InvalidateGeometrySources(provider);
        // Both handlers capture the provider and resolve the caches from it on each event. Because
        // the session holds these delegates, the provider stays reachable from the session.
        session.ActiveDocumentChanged += (_, _) => InvalidateGeometrySources(provider);

        return provider;
    }

    /// <summary>
    /// Clears the geometry cache, then the registered model sources, then the scan results. Each is
    /// a singleton, so resolving one here creates it if nothing has used it yet.
    /// </summary>
    private static void InvalidateGeometrySources(IServiceProvider provider)
    {
        provider.GetRequiredService<GeometryService>().Clear();
        provider.GetRequiredService<ModelSourceRegistry>().Clear();
        provider.GetRequiredService<ScanResultCache>().Clear();
    }

    /// <summary>
    /// Opens the tested-system library over a global and a company database file. Assembly-load and
    /// access failures are turned into InvalidOperationException with a message aimed at the user;
    /// any other exception propagates unchanged.
    /// </summary>
    private static ITestedSystemRepository OpenLibrary(IServiceProvider sp)
    {
        try
        {
            // Each LibraryScope maps to one database path. Because the repository is a singleton,
            // this runs once per container.
            System.Collections.Generic.Dictionary<BWICCompliance.Core.Model.Library.LibraryScope, string> paths =
                new System.Collections.Generic.Dictionary<BWICCompliance.Core.Model.Library.LibraryScope, string>
                {
                    [BWICCompliance.Core.Model.Library.LibraryScope.Global] = AddinPaths.GlobalDatabasePath,
                    [BWICCompliance.Core.Model.Library.LibraryScope.Company] = AddinPaths.CompanyDatabasePath
                };

            // The user context, clock and logger come from the same container, so the library
            // works with the launching user created in Build.
            return TestedSystemLibrary.Open(
                paths,
                sp.GetRequiredService<IUserContext>(),
                sp.GetRequiredService<IClock>(),
                sp.GetRequiredService<IAppLogger>(),
                true);
        }
        catch (Exception ex) when (ex is System.IO.FileNotFoundException or System.IO.FileLoadException or BadImageFormatException or DllNotFoundException)
        {
            // The filter above matches only assembly and native library load failures, which
            // indicate files missing beside the add-in. The original exception is kept as the
            // inner exception.
            throw new InvalidOperationException(
                "The Tested Details library could not be opened because part of the add-in is missing from its installation folder:" +
                System.Environment.NewLine + System.Environment.NewLine + AddinPaths.InstallDirectory + System.Environment.NewLine + System.Environment.NewLine +
                "The database components (Microsoft.Data.Sqlite.dll, SQLitePCLRaw.*.dll and e_sqlite3.dll) have to sit beside BWICCompliance.Revit.dll. " +
                "Rebuild with -p:DeployToRevit=true and restart Revit; if they are still absent, the build did not copy its package dependencies." +
                System.Environment.NewLine + System.Environment.NewLine + "Underlying error: " + ex.Message,
                ex);
        }
        catch (System.UnauthorizedAccessException ex)
        {
            // Access refusal is reported against the directory part of the company database path,
            // and the original exception is kept as the inner exception.
            throw new InvalidOperationException(
                "The Tested Details Library could not be opened because Windows refused access to the folder it keeps its files in:" +
                System.Environment.NewLine + System.Environment.NewLine + System.IO.Path.GetDirectoryName(AddinPaths.CompanyDatabasePath) + System.Environment.NewLine + System.Environment.NewLine +
                "That folder belongs to your own Windows account, so this normally means a policy, a redirected profile or security software is blocking it. " +
                "Your IT department can confirm the folder exists and that you can write to it." +
                System.Environment.NewLine + System.Environment.NewLine + "Underlying error: " + ex.Message,
                ex);
        }
    }
}
