using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BWICCompliance.Core.Platform;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Revit.Application;
using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands
{
    /// <summary>Shows the assessments already produced for the open document.</summary>
    /// <remarks>
    /// The records are read here and handed to the window, so the window reads no file itself and owns no
    /// Revit handle.
    /// </remarks>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public sealed class ShowAssessmentHistoryCommand : BwicCommandBase
    {
        /// <inheritdoc />
        protected override string CommandName => "Assessment History";

        /// <inheritdoc />
        protected override Result ExecuteCore(ExternalCommandData commandData, IServiceProvider services, IAppLogger logger)
        {
            var session = services.GetRequiredService<IRevitSession>();
            // Without an active document there is no path to key the audit trail by, so the
            // command stops before touching the store.
            if (string.IsNullOrWhiteSpace(session.ActiveDocumentGuid))
            {
                TaskDialog.Show("BWIC Compliance", "No document is open.");
                return Result.Cancelled;
            }

            // Records are stored per document path under the user data directory, so each open
            // model lists only its own assessments.
            var store = new FileAuditTrailStore(session.ActiveDocumentPath, AddinPaths.UserDataDirectory);
            IReadOnlyList<StoredAssessment> assessments = store.List();

            HistoryWindowHost.Show(services, assessments, store.FolderFor(), LibraryWindowHost.MainWindowHandle(commandData.Application));
            // The count is logged after the window opens; an empty list still opens the window and
            // logs zero records.
            logger.Info($"Assessment history opened: {assessments.Count} record(s).");
            return Result.Succeeded;
        }
    }
}
