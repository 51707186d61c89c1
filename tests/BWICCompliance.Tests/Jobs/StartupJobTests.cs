using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Revit.Application;
using BWICCompliance.Revit.Interop;
using BWICCompliance.Revit.Licensing;
using DalviRo.Licensing;
using LicenceServer;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BWICCompliance.Tests.Jobs;

/// <summary>
/// The start as Revit 2025 makes it: BwicApplication.OnStartup on the stand-in's UIControlledApplication, with the
/// licence server stand-in named by BWIC_LICENCE_SERVER, then OnShutdown.
/// </summary>
[Collection(LicenceServerCollection.Name)]
public class StartupJobTests
{
    private const string Open = "BWICCompliance.Revit.Commands.RequiresOpenDocument";
    private const string Anytime = "BWICCompliance.Revit.Commands.AvailableWithoutDocument";

    /// <summary>Panel, button name, command class and availability class, in ribbon order.</summary>
    private static readonly (string Panel, string Name, string Command, string Availability)[] Ribbon =
    {
        ("Analysis", "BwicScanModel", "ScanModelCommand", Open),
        ("Review", "BwicDashboard", "ShowDashboardCommand", Anytime),
        ("Review", "BwicAssessmentHistory", "ShowAssessmentHistoryCommand", Open),
        ("Review", "BwicRecordAssessment", "RecordAssessmentCommand", Open),
        ("Review", "BwicLibrary", "ShowLibraryCommand", Anytime),
        ("Configuration", "BwicSettings", "ShowProjectSettingsCommand", Open),
        ("Configuration", "BwicMapPackage", "MapPackageCommand", Open),
        ("Output", "BwicWriteResults", "WriteResultsCommand", Open),
        ("Output", "BwicExport", "ExportReportCommand", Open),
        ("Output", "BwicHelp", "HelpCommand", Anytime),
    };

    [Fact]
    public async Task Startup_builds_the_provider_and_the_ribbon_unlicensed_and_shutdown_releases_them()
    {
        using var server = StandInServer.Start(0);
        var saved = Environment.GetEnvironmentVariable(LicensingOptions.ServerVariable);
        Environment.SetEnvironmentVariable(LicensingOptions.ServerVariable, server.Address);
        using var addin = new AddinHarness();
        var app = new BwicApplication();
        try
        {
            Assert.Equal(Result.Succeeded, app.OnStartup(addin.Controlled));
            Assert.True(BwicApplication.IsStarted);

            // The provider resolves what the commands ask it for.
            var services = BwicApplication.Services;
            Assert.NotNull(services.GetRequiredService<IAppLogger>());
            Assert.NotNull(services.GetRequiredService<RevitSession>());
            Assert.NotNull(services.GetRequiredService<RevitExternalEventBridge>());
            Assert.NotNull(services.GetRequiredService<ITelemetryConsentStore>());
            Assert.NotNull(services.GetRequiredService<ITestedSystemRepository>());
            var licence = Assert.IsType<RaldaLiaLicenseService>(services.GetRequiredService<ILicenseService>());

            // Ten buttons on four panels, each naming a command (and an availability class) that Revit can make.
            var tab = Assert.Single(addin.Controlled.RibbonTabs);
            Assert.Equal("BWIC Compliance", tab);
            var buttons = addin.Controlled.GetRibbonPanels(tab)
                .SelectMany(panel => panel.GetItems().Select(item => item.Data).OfType<PushButtonData>()
                    .Select(data => (panel.Name, data)))
                .ToList();
            Assert.Equal(Ribbon.Select(b => (b.Panel, b.Name, "BWICCompliance.Revit.Commands." + b.Command, b.Availability)),
                buttons.Select(b => (b.Name, b.data.Name, b.data.ClassName, b.data.AvailabilityClassName)));
            var addinAssembly = typeof(BwicApplication).Assembly;
            // With no document open, Revit greys out a button with no availability class: only the dashboard, the
            // library and help stay available then.
            var noDocument = new UIApplication(addin.Controlled.Application);
            foreach (var (_, data) in buttons)
            {
                Assert.Equal(addinAssembly.Location, data.AssemblyName);
                Assert.IsAssignableFrom<IExternalCommand>(Activator.CreateInstance(addinAssembly.GetType(data.ClassName, true)!));
                var availability = Assert.IsAssignableFrom<IExternalCommandAvailability>(
                    Activator.CreateInstance(addinAssembly.GetType(data.AvailabilityClassName, true)!));
                Assert.Equal(data.AvailabilityClassName == Anytime, availability.IsCommandAvailable(noDocument, new CategorySet()));
            }

            // The background refresh asks the stand-in, which issues nothing: the machine stays unlicensed.
            for (var waited = 0; waited < 100 && !File.ReadAllText(addin.LogFile).Contains("[Licence] Refreshed:"); waited++)
            {
                await Task.Delay(100);
            }
            Assert.Contains("[Licence] Refreshed: Unlicensed.", File.ReadAllText(addin.LogFile));
            Assert.Equal(LicenseStatus.Unlicensed, licence.State.Status);
            Assert.False(licence.State.IsLicensed);
            Assert.Contains("Startup complete.", File.ReadAllText(addin.LogFile));
        }
        finally
        {
            Assert.Equal(Result.Succeeded, app.OnShutdown(addin.Controlled));
            Environment.SetEnvironmentVariable(LicensingOptions.ServerVariable, saved);
        }

        // Shut down: the provider is gone, and nothing on the way out failed.
        Assert.False(BwicApplication.IsStarted);
        Assert.Throws<InvalidOperationException>(() => BwicApplication.Services);
        var log = File.ReadAllText(addin.LogFile);
        Assert.Contains("Shutting down.", log);
        Assert.DoesNotContain("Startup failed.", log);
        Assert.DoesNotContain("Shutdown failed.", log);
    }
}
