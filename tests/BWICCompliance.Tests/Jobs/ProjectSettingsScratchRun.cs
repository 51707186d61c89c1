using System.Reflection;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Database.Settings;
using BWICCompliance.Revit.Commands;
using Xunit;
using Xunit.Abstractions;

namespace BWICCompliance.Tests.Jobs;

[Collection(AddinCollection.Name)]
public class ProjectSettingsScratchRun
{
    private readonly ITestOutputHelper _output;
    public ProjectSettingsScratchRun(ITestOutputHelper output) => _output = output;

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CommandBody(bool unreadable)
    {
        using var addin = new AddinHarness();
        addin.Open(AddinHarness.Model("small.json"));
        string projectId = addin.Get<IRevitSession>().ActiveDocumentGuid!;
        string file = Path.Combine(addin.UserDataDirectory, "projects", JsonProjectSettingsStore.ProjectFolderName(projectId), "assessment-settings.json");
        if (unreadable) { Directory.CreateDirectory(Path.GetDirectoryName(file)!); File.WriteAllText(file, "{ not json"); }
        var console = Console.Out; var text = new StringWriter(); Console.SetOut(text);
        try
        {
            using var inline = addin.Inline();
            var body = typeof(ShowProjectSettingsCommand).GetMethod("ExecuteCore", BindingFlags.NonPublic | BindingFlags.Instance)!;
            try { _output.WriteLine("result " + body.Invoke(new ShowProjectSettingsCommand(), new object[] { addin.CommandData, addin.Services, addin.Logger })); }
            catch (TargetInvocationException e) { _output.WriteLine("stopped: " + e.InnerException!.GetType().Name + ": " + e.InnerException.Message.Split('\n')[0]); }
        }
        finally { Console.SetOut(console); }
        _output.WriteLine("stdout:\n" + text);
        foreach (var line in File.ReadAllLines(addin.LogFile).Where(l => l.Contains("ssessment settings") || l.Contains("Project Settings"))) _output.WriteLine("log: " + line);
    }
}
