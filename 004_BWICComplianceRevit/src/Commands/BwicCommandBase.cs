using System.Runtime.CompilerServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;
using BWICCompliance.Revit.Application;
using BWICCompliance.Revit.Interop;
using BWICCompliance.Revit.Licensing;
using DalviRo.Licensing;
using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands;

/// <summary>
/// The single place where plug-in state, the licence and the command's feature are checked before a command's own work,
/// and where its usage is reported after it. Keeping this in one base class stops each command from growing its own guard.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public abstract class BwicCommandBase : IExternalCommand
{
    /// <summary>
    /// Used as the logger scope, the telemetry command name and the title in failure dialogs, so
    /// renaming it changes all three.
    /// </summary>
    protected abstract string CommandName { get; }

    /// <summary>
    /// The command body, run once the licence and feature checks have passed.
    /// </summary>
    protected abstract Result ExecuteCore(ExternalCommandData commandData, IServiceProvider services, IAppLogger logger);

    /// <summary>
    /// A command that must still be able to run while there is no valid licence skips the licence and feature checks.
    /// </summary>
    protected virtual bool RunsWithoutLicence => false;

    /// <summary>
    /// The feature this command uses, or <c>null</c> when it needs no permission of its own.
    /// </summary>
    protected virtual string? RequiredFeature => null;

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        // A start-up failure leaves no service provider to resolve from, so this check has to come
        // before anything touches Services.
        if (!BwicApplication.IsStarted)
        {
            TaskDialog.Show("BWIC Compliance",
                "BWIC Compliance did not start correctly, so this command is unavailable.\n\nCheck the log in:\n" +
                AddinPaths.LogDirectory);
            return Result.Cancelled;
        }

        var services = BwicApplication.Services;
        var logger = services.GetRequiredService<IAppLogger>().ForScope(CommandName);

        // Learn which Revit user is signed in before the licence is checked.
        services.GetService<RevitUserContext>()?.TryAdoptRevitUsername(commandData.Application.Application.Username);

        // The licence is checked before the feature, so a machine with no licence is offered a
        // trial rather than told the feature is missing.
        if (!RunsWithoutLicence && !IsLicensed(services, logger, commandData))
            return Result.Cancelled;

        if (!RunsWithoutLicence && !IncludesFeature(services, logger))
            return Result.Cancelled;

        // The disclosure comes before the first thing the plug-in does, so telemetry is never recorded ahead of it.
        ShowConsentIfNeeded(services, commandData);

        try
        {
            logger.Info("Invoked.");
            // Everything in the body, including exceptions it throws, runs inside the inline
            // scope, and the scope is disposed before the catch blocks run.
            using (services.GetRequiredService<RevitExternalEventBridge>().EnterInlineScope(commandData.Application))
            {
                var result = ExecuteCore(commandData, services, logger);
                logger.Info($"Completed: {result}.");
                // Usage is reported only on the normal path; a thrown exception is reported as a
                // crash instead, and a cancellation is not reported at all.
                ReportUsage(services, result);
                return result;
            }
        }
        catch (OperationCanceledException)
        {
            logger.Info("Cancelled by the user.");
            return Result.Cancelled;
        }
        catch (Exception exception)
        {
            logger.Error("Command failed.", exception);
            // The crash is reported before the dialog, because the dialog blocks until the user
            // closes it.
            ReportCrash(services, exception);

            new TaskDialog("BWIC Compliance")
            {
                MainInstruction = $"{CommandName} could not complete.",
                MainContent = exception.Message,
                ExpandedContent = exception.ToString(),
                FooterText = "Details written to " + AddinPaths.LogDirectory
            }.Show();
            return Result.Cancelled;
        }
    }

    // Not inlined: the consent window needs WPF, which is resolved only once a command gets past its checks.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void ShowConsentIfNeeded(IServiceProvider services, ExternalCommandData commandData) =>
        TelemetryConsentWindow.ShowIfNeeded(services.GetRequiredService<ITelemetryConsentStore>(), "BWIC Compliance",
            commandData.Application.MainWindowHandle);

    /// <summary>
    /// Checks the feature this command uses, if it has one. Without an entitlement service nothing is refused.
    /// </summary>
    private bool IncludesFeature(IServiceProvider services, IAppLogger logger)
    {
        var feature = RequiredFeature;
        if (feature is null)
            return true;

        // When no entitlement service is registered, every feature is allowed; only an explicit
        // refusal stops the command.
        var entitlement = services.GetService<IEntitlementService>();
        if (entitlement is null)
            return true;

        var permission = entitlement.MayUseFeature(feature);
        if (permission.IsAllowed)
            return true;

        logger.Warn($"Refused: {permission.Cause}. {permission.Reason}");

        new TaskDialog("BWIC Compliance")
        {
            MainInstruction = $"{CommandName} is not included in this licence.",
            MainContent = permission.Reason + "\n\n" + permission.NextStep
        }.Show();
        return false;
    }

    /// <summary>
    /// Checks the licence on this machine. When there is none, the user is offered a trial or the way to activate a key;
    /// a trial started from here lets the command carry on.
    /// </summary>
    private bool IsLicensed(IServiceProvider services, IAppLogger logger, ExternalCommandData commandData)
    {
        // Any other licence service, or none at all, lets the command run; only this
        // implementation is checked here.
        if (services.GetService<ILicenseService>() is not RaldaLiaLicenseService licence)
            return true;

        var state = licence.State;
        if (state.IsLicensed)
            return true;

        logger.Warn($"Refused: {state.Status}. {state.Message}");

        string instruction, content;
        switch (state.Status)
        {
            case LicenseStatus.Expired:
                instruction = "This licence has expired.";
                content = state.Message +
                          "\n\nRenew it at info@licensing.example, then activate again from the Help screen.";
                break;
            case LicenseStatus.Unconfirmed:
                instruction = "The licence could not be confirmed.";
                content = state.Message +
                          "\n\nThis is a connection problem, not a problem with your licence key. The add-in runs for 14 days " +
                          "between checks; this machine has gone longer than that without reaching the licence server.";
                break;
            default:
                instruction = "Start your free trial of BWIC Compliance.";
                content = "Every feature is included for 14 days. No payment details are asked for, and the licence key is " +
                          "emailed to you so you can reinstall without writing to support.";
                break;
        }

        if (!string.IsNullOrWhiteSpace(state.Warning))
            content = content + "\n\n" + state.Warning;

        // A trial is offered only when no licence exists yet; an expired or unverified licence can
        // only be activated again.
        var offersTrial = state.Status != LicenseStatus.Expired && state.Status != LicenseStatus.Unconfirmed;
        var dialog = new TaskDialog("BWIC Compliance — Licence")
        {
            MainInstruction = instruction,
            MainContent = content,
            FooterText = "Device " + licence.DeviceIdForDisplay + "  ·  info@licensing.example  ·  www.licensing.example"
        };
        if (offersTrial)
        {
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Start a free 14-day trial",
                "Enter your work email and carry on. Nothing else is asked for.");
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "I already have a licence key",
                "Open Help and activate it.");
        }
        else
        {
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Open Help and activate");
        }
        dialog.CommonButtons = TaskDialogCommonButtons.Close;
        dialog.DefaultButton = TaskDialogResult.CommandLink1;

        var choice = dialog.Show();
        // CommandLink1 means "start trial" only when a trial was offered; otherwise it means "open
        // Help", which the check below handles.
        if (offersTrial && choice == TaskDialogResult.CommandLink1)
            return StartTrial(licence, logger, commandData);

        if (choice == TaskDialogResult.CommandLink1 || choice == TaskDialogResult.CommandLink2)
            HelpWindowHost.Show(services, commandData.Application.MainWindowHandle);

        // Opening Help never lets the command carry on, even if a key is activated there; the user
        // has to run the command again.
        return false;
    }

    /// <summary>
    /// Shows the trial window; the command carries on only when a licence is in place afterwards.
    /// </summary>
    private static bool StartTrial(RaldaLiaLicenseService licence, IAppLogger logger, ExternalCommandData commandData)
    {
        var window = new TrialWindow(licence, "BWIC Compliance");
        window.SetOwnerWindow(commandData.Application.MainWindowHandle);
        window.ShowDialog();

        // The window's own result is not trusted for the decision; only the licence state after it
        // closes counts.
        if (licence.State.IsLicensed)
        {
            logger.Info("Trial started on this machine; the command carries on.");
            return true;
        }

        logger.Info("The trial was not started: " +
                    (window.Result is null ? "the window was closed." : window.Result.Code.ToString()));
        return false;
    }

    /// <summary>
    /// Records that the command ran without waiting for the recording to finish, so measurement never holds up a command.
    /// </summary>
    private void ReportUsage(IServiceProvider services, Result result)
    {
        var recorder = services.GetService<TelemetryRecorder>();
        if (recorder is null)
            return;

        // No manufacturers, filters or document names: only that the command ran and whether it succeeded.
        _ = recorder.RecordUsageAsync("command", new Dictionary<string, string>
        {
            ["command"] = CommandName,
            ["result"] = result.ToString()
        });
    }

    /// <summary>
    /// Reports a failed command without waiting for the report to finish, so measurement never becomes the reason a
    /// command appears to fail.
    /// </summary>
    private void ReportCrash(IServiceProvider services, Exception exception)
    {
        var recorder = services.GetService<TelemetryRecorder>();
        if (recorder is null)
            return;

        _ = recorder.RecordCrashAsync(CommandName, exception);
    }

    /// <summary>
    /// A command whose body is not yet implemented says so and changes nothing, so it fails visibly rather than silently
    /// doing nothing.
    /// </summary>
    protected static Result ShowNotYetImplemented(string feature, string phase)
    {
        new TaskDialog("BWIC Compliance")
        {
            MainInstruction = $"{feature} is not available yet.",
            MainContent = $"This is delivered in {phase}. Everything it depends on is in place; the screen itself is not.",
            FooterText = $"BWIC Compliance {BwicApplication.PluginVersion}."
        }.Show();
        return Result.Cancelled;
    }
}
