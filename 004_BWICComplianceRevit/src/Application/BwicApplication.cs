using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

using Autodesk.Revit.UI;

using Microsoft.Extensions.DependencyInjection;

using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Revit.Commands;
using BWICCompliance.Revit.Interop;

namespace BWICCompliance.Revit.Application
{
    /// <summary>
    /// The external application entry point. Revit loads this class by name from the .addin
    /// manifest and calls <see cref="OnStartup"/> during its own startup.
    /// </summary>
    public sealed class BwicApplication : IExternalApplication
    {
        private static ServiceProvider _services;
        private static IAppLogger _logger;

        internal static global::System.IServiceProvider Services
        {
            get
            {
                // Null both before startup and after shutdown, or when Start failed, so callers
                // get this message rather than a null reference.
                if (_services == null)
                {
                    throw new InvalidOperationException(
                        "BWIC Compliance did not start correctly. " +
                        "Check the log in %LOCALAPPDATA%\\BWICCompliance\\logs.");
                }
                return _services;
            }
        }

        /// <summary>True if startup has completed in this session.</summary>
        internal static bool IsStarted
        {
            get { return _services != null; }
        }

        /// <summary>The plugin version, used for log headers and error messages.</summary>
        internal static string PluginVersion
        {
            get
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                return version == null ? "0.0.0" : version.ToString(3);
            }
        }

        /// <summary>
        /// Installs the assembly resolver that prefers the copies in the add-in folder, then starts.
        /// </summary>
        public Result OnStartup(UIControlledApplication application)
        {
            // Must run before Start, whose referenced types may need the resolver to load.
            AddinAssemblyResolver.Install(AddinPaths.InstallDirectory);
            return Start(application);
        }

        // Not inlined: the types this method references must only be resolved after the
        // assembly resolver has been installed in OnStartup above.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Result Start(UIControlledApplication application)
        {
            try
            {
                AddinPaths.EnsureUserDirectories();

                var revitVersion = application.ControlledApplication.VersionNumber;
                // The log file is created only after EnsureUserDirectories has made its folder.
                _logger = new Core.Platform.RollingFileLogger(
                    AddinPaths.LogFilePath(revitVersion),
                    false);

                // Resolutions before this line happen without a logger.
                AddinAssemblyResolver.ReportTo(_logger);

                _logger.Info(
                    "BWIC Compliance " + PluginVersion +
                    " starting in Revit " + revitVersion +
                    " (built for " + Versioning.RevitVersionAdapterFactory.CompiledForVersion + ").");

                _services = AddinBootstrapper.Build(application, _logger);

                new RibbonBuilder(_logger).Build(application);

                // After the ribbon is up, so a request still in flight cannot delay what the
                // user sees.
                (_services.GetService(typeof(ILicenseService)) as Licensing.RaldaLiaLicenseService)
                    ?.BeginBackgroundRefresh();

                _logger.Info("Startup complete.");
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Startup failure must never crash Revit. The failure is logged and reported;
                // Revit carries on without the ribbon.
                _logger?.Error("Startup failed.", ex);
                TaskDialog.Show(
                    "BWIC Compliance",
                    "BWIC Compliance could not start.\n\n" + ex.Message +
                    "\n\nDetails have been written to:\n" + AddinPaths.LogDirectory);

                // Succeeded rather than Failed, so Revit does not raise its own failure dialog on
                // top of this one.
                return Result.Succeeded;
            }
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            try
            {
                _logger?.Info("Shutting down.");

                // Windows are closed before the provider is disposed, so no open window keeps
                // using disposed services. No window can be open while WPF is not loaded, and the
                // hosts' window fields would load it.
                if (AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework"))
                {
                    LibraryWindowHost.Close();
                    DashboardWindowHost.Close();
                    ScanWindowHost.Close();
                    HistoryWindowHost.Close();
                    ProjectSettingsWindowHost.Close();
                    HelpWindowHost.Close();
                    MapPackageWindowHost.Close();
                }

                // These two are disposed explicitly, ahead of the provider.
                _services?.GetService<RevitExternalEventBridge>()?.Dispose();
                _services?.GetService<RevitSession>()?.Dispose();
                _services?.Dispose();
                _services = null;

                // Uninstalled last, as disposal above may still need assemblies from the add-in
                // folder.
                AddinAssemblyResolver.Uninstall();

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                _logger?.Error("Shutdown failed.", ex);
                // Errors are swallowed so a shutdown fault never reaches Revit.
                return Result.Succeeded;
            }
        }
    }
}
