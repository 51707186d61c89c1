using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Model.Licensing;
using BWICCompliance.Core.Model.Telemetry;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;
using BWICCompliance.Revit.Application;
using BWICCompliance.Revit.Commands;
using BWICCompliance.Revit.Licensing;
using DalviRo.Licensing;
using LicenceServer;
using Xunit;

namespace BWICCompliance.Tests.Jobs;

/// <summary>
/// The licence gate, the trial, the metered check and telemetry, from the start against the licence server stand-in:
/// nothing is licensed, so every gated button stops at the trial offer, and every request reaches the stand-in and
/// comes back refused without changing the machine's state.
/// </summary>
[Collection(LicenceServerCollection.Name)]
public class LicenceGateJobTests
{
    [Fact]
    public async Task Without_a_licence_every_gated_button_offers_a_trial_and_every_request_is_refused()
    {
        var server = StandInServer.Start(0);
        var saved = Environment.GetEnvironmentVariable(LicensingOptions.ServerVariable);
        Environment.SetEnvironmentVariable(LicensingOptions.ServerVariable, server.Address);
        var console = Console.Out;
        try
        {
            using var addin = new AddinHarness();
            var app = new BwicApplication();
            Assert.Equal(Result.Succeeded, app.OnStartup(addin.Controlled));
            try
            {
                addin.Open(AddinHarness.Model("small.json"));

                // The start's background refresh reaches the stand-in and leaves the machine unlicensed.
                var refreshed = "[Licence] Refreshed: Unlicensed. " + StandInServer.Refusal;
                await Until(() => Log(addin).Contains(refreshed));
                Assert.Contains(refreshed, Log(addin));

                // Every button but Help stops at the licence dialog with the trial offer, and is cancelled.
                var gated = Buttons(addin.Controlled).Where(b => b.ClassName != typeof(HelpCommand).FullName).ToList();
                Assert.Equal(9, gated.Count);
                foreach (var button in gated)
                {
                    var shown = new StringWriter();
                    Console.SetOut(shown);
                    var message = string.Empty;
                    var command = (IExternalCommand)Activator.CreateInstance(typeof(BwicApplication).Assembly.GetType(button.ClassName, true)!)!;
                    var result = command.Execute(addin.CommandData, ref message, new ElementSet());
                    Console.SetOut(console);

                    Assert.Equal(Result.Cancelled, result);
                    Assert.Contains("Start your free trial of BWIC Compliance.", shown.ToString());
                    Assert.Contains("> Start a free 14-day trial", shown.ToString());
                }
            }
            finally
            {
                Console.SetOut(console);
                app.OnShutdown(addin.Controlled);
            }

            // TrialWindow's request is refused by the stand-in, and the machine stays unlicensed.
            var licence = (RaldaLiaLicenseService)addin.Get<ILicenseService>();
            var trial = await licence.StartTrialAsync("someone@company.example", "A Person", "A Company");
            Assert.Equal(TrialResultCode.NoTrialPlan, trial.Code);
            Assert.Equal(StandInServer.Refusal, trial.Message);
            Assert.Equal(LicenseStatus.Unlicensed, licence.State.Status);

            // Scan Model's meter: the licence is asked first, so an unlicensed machine is refused before counting.
            var grant = await addin.Get<MeteredUsage>().ForScanAsync(null!);
            Assert.False(grant.IsGranted);
            Assert.Equal(PermissionCause.NotLicensed, grant.Permission.Cause);
            var consumer = addin.Get<IUsageConsumer>();
            var refused = await consumer.ConsumeAsync(UsageKind.Check, 1, null!, "scan-refused");
            Assert.True(refused.IsReachable);
            Assert.Equal(PermissionCause.NotLicensed, refused.Cause);
            Assert.Equal(StandInServer.Refusal, refused.Message);

            // Telemetry: nothing is sent without consent; with it, the usage goes to the stand-in and is not sent.
            var consent = addin.Get<ITelemetryConsentStore>();
            var recorder = addin.Get<TelemetryRecorder>();
            var usage = new Dictionary<string, string> { ["command"] = "Scan Model", ["result"] = "Succeeded" };
            Assert.False(await recorder.RecordUsageAsync("command", usage));
            Assert.DoesNotContain("[Telemetry] usage command:", Log(addin));
            consent.Save(new TelemetryConsent(true, false), TelemetryConsentWindow.NoticeVersion, DateTimeOffset.UtcNow);
            Assert.True(consent.Load().UsageAllowed);
            Assert.Equal(TelemetryConsentWindow.NoticeVersion, consent.AcceptedVersion());
            Assert.False(await recorder.RecordUsageAsync("command", usage));
            Assert.Contains("[Telemetry] usage command: not sent", Log(addin));

            // With the server gone, a count is unreachable and names no cause.
            server.Dispose();
            var unreachable = await consumer.ConsumeAsync(UsageKind.Check, 1, null!, "scan-unreachable");
            Assert.False(unreachable.IsReachable);
            Assert.Equal(PermissionCause.None, unreachable.Cause);
            Assert.Contains("could not be reached", unreachable.Message);
        }
        finally
        {
            server.Dispose();
            Environment.SetEnvironmentVariable(LicensingOptions.ServerVariable, saved);
        }
    }

    private static IEnumerable<PushButtonData> Buttons(UIControlledApplication controlled) =>
        controlled.RibbonTabs.SelectMany(controlled.GetRibbonPanels).SelectMany(p => p.GetItems())
            .Select(i => i.Data).OfType<PushButtonData>();

    private static string Log(AddinHarness addin) => File.ReadAllText(addin.LogFile);

    private static async Task Until(Func<bool> condition)
    {
        for (var waited = 0; !condition() && waited < 10_000; waited += 50)
        {
            await Task.Delay(50);
        }
    }
}
