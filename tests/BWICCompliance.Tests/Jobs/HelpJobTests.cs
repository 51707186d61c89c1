using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Revit.Application;
using BWICCompliance.Revit.Commands;
using BWICCompliance.Revit.Licensing;
using BWICCompliance.UI.ViewModels;
using CommunityToolkit.Mvvm.Input;
using DalviRo.Licensing;
using LicenceServer;
using Xunit;

namespace BWICCompliance.Tests.Jobs;

/// <summary>
/// Help, which runs without a licence, behind its window: the view models HelpWindowHost builds from the add-in's
/// provider, with the licence server stand-in named by BWIC_LICENCE_SERVER.
/// </summary>
[Collection(LicenceServerCollection.Name)]
public class HelpJobTests
{
    [Fact]
    public async Task Help_shows_this_copy_and_carries_each_licence_action_to_the_server()
    {
        using var server = StandInServer.Start(0);
        var saved = Environment.GetEnvironmentVariable(LicensingOptions.ServerVariable);
        Environment.SetEnvironmentVariable(LicensingOptions.ServerVariable, server.Address);
        try
        {
            using var addin = new AddinHarness();
            // A licence file this machine cannot read: the local state that Sign out is there to forget.
            var licenceFile = Path.Combine(addin.UserDataDirectory, "licence.json");
            File.WriteAllText(licenceFile, "not a licence");

            var help = HelpWindowHost.ViewModel(addin.Services, IntPtr.Zero);
            var licence = (RaldaLiaLicenseService)addin.Get<ILicenseService>();

            // What the window shows: versions, licence state, device id, rulesets found, the log location.
            Assert.Equal("BWIC Compliance", help.Product.Name);
            Assert.Equal(BwicApplication.PluginVersion, help.Product.BuildVersion);
            Assert.Equal("2025", help.Product.RunningRevit);
            Assert.True(help.ShowsActivation);
            Assert.True(help.Licence.HasStoredLicence);
            Assert.Equal("Not activated", help.Licence.Status);
            Assert.Matches("^[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}$", help.Licence.DeviceId);
            Assert.Contains(help.Diagnostics.Single(g => g.Heading == "RULESETS").Lines, l => l.Label == "bwic-default" && !l.IsProblem);
            foreach (var line in new[]
            {
                "! Status: Not activated", "  Device: " + help.Licence.DeviceId, "  Plugin version: " + BwicApplication.PluginVersion,
                "  Version adapter: Revit2025Adapter", "  bwic-default@1.0.0: ", "  Log folder: " + Path.GetDirectoryName(addin.LogFile),
                "  Licence file: " + licenceFile, "  Product id: " + RaldaLiaLicenseService.ProductId,
            })
            {
                Assert.Contains(line, help.DiagnosticReportText);
            }

            // The harmless mistake: with no key the button cannot be pressed, and nothing reaches the licence client.
            foreach (var blank in new[] { string.Empty, "   " })
            {
                help.LicenseKey = blank;
                Assert.False(await Press(help.ActivateCommand));
            }
            Assert.Null(help.Notice);
            Assert.DoesNotContain("Activation", File.ReadAllText(addin.LogFile));

            // Activate and Refresh reach the server, whose refusal is what the panel says; the refused key stays.
            help.LicenseKey = "BWIC-0000-0000";
            Assert.True(await Press(help.ActivateCommand));
            Refused(help);
            Assert.Equal("BWIC-0000-0000", help.LicenseKey);
            Assert.True(await Press(help.RefreshCommand));
            Refused(help);

            // Sign out forgets what this machine held.
            Assert.True(help.SignOutCommand.CanExecute(null));
            help.SignOutCommand.Execute(null);
            Assert.False(File.Exists(licenceFile));
            Assert.Null(licence.State.Stored);
            Assert.False(help.Licence.HasStoredLicence);

            // The device list, as "See devices" builds it and its window loads it, and a release from it.
            var devices = HelpWindowHost.DevicesViewModel(licence, help.Product.Name);
            await devices.LoadAsync();
            Assert.Empty(devices.Rows);
            Assert.True(devices.MessageIsProblem);
            Assert.Equal(StandInServer.Refusal, devices.Message);
            Assert.True(await Press(devices.ReleaseCommand, new DeviceRow("0123456789abcdef0123456789abcdef", "Site laptop", string.Empty, false)));
            Assert.True(devices.MessageIsProblem);
            Assert.Equal(StandInServer.Refusal, devices.Message);
        }
        finally
        {
            Environment.SetEnvironmentVariable(LicensingOptions.ServerVariable, saved);
        }
    }

    /// <summary>As a button does: the command runs only while it says it can.</summary>
    private static async Task<bool> Press(IAsyncRelayCommand command, object? parameter = null)
    {
        if (!command.CanExecute(parameter)) return false;
        await command.ExecuteAsync(parameter);
        return true;
    }

    private static void Refused(HelpViewModel help)
    {
        Assert.False(help.Licence.IsLicensed);
        Assert.Equal(StandInServer.Refusal, help.Licence.Message);
        Assert.Equal(StandInServer.Refusal, help.Notice);
        Assert.True(help.NoticeIsProblem);
    }
}
