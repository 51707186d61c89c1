using BWICCompliance.Core.Model.Project;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;

using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands;

/// <summary>
/// The window's "register this project" action.
/// </summary>
internal static partial class ProjectSettingsWindowHost
{
    /// <summary>
    /// Stamps the active model as a registered project in the name of the person using Revit.
    /// Returns the registration written, or <c>null</c> when none could be: the store has then
    /// logged why (a linked or family document, or a refused transaction).
    /// </summary>
    private static async Task<ProjectRegistration?> RegisterAsync(
        IProjectIdentityStore identity,
        IServiceProvider services,
        IAppLogger logger)
    {
        var stampedBy = services.GetRequiredService<IUserContext>().DisplayName;

        // The window is modeless, so the store's transaction is queued through the external event;
        // ConfigureAwait(true) brings the answer back to the window's thread.
        var written = await identity.RegisterAsync(stampedBy).ConfigureAwait(true);
        if (written is null)
        {
            logger.Warn("Project Settings: the project was not registered.");
        }

        return written;
    }
}
