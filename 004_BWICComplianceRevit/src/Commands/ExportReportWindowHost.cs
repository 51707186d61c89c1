using System;
using System.Collections.Generic;
using System.Windows.Interop;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Services;
using BWICCompliance.Export;
using BWICCompliance.UI.ViewModels;
using BWICCompliance.UI.Views;

namespace BWICCompliance.Revit.Commands
{
    /// <summary>Shows the unified report's single page: one sheet, the two document kinds, and the audiences it is written for.</summary>
    internal static class ExportReportWindowHost
    {
        /// <summary>
        /// Asks which document to produce. <c>null</c> is a cancellation, not <see cref="ExportReportKind.Standard"/>, because every other way of leaving
        /// the window (Escape, the close box) also reports a non-true dialog result and must not be folded into a choice the sender made.
        /// </summary>
        public static ExportReportKind? Ask(IReadOnlyList<AssessedOpening> assessed, PackageMappingSettings packages, IntPtr ownerHandle)
        {
            var viewModel = new ExportReportViewModel
            {
                AssessedCount = assessed != null ? assessed.Count : 0,
                UnresolvedCount = Unresolved(assessed),
                HasResponsibilities = packages != null && packages.Assignments.Count > 0
            };

            var window = new ExportReportWindow { DataContext = viewModel };
            window.SetOwnerWindow(ownerHandle);

            return window.ShowDialog() != true ? (ExportReportKind?)null : viewModel.Kind;
        }

        /// <summary>Openings whose responsibility is in question, for the summary's count beside the audience that answers for them.</summary>
        private static int Unresolved(IReadOnlyList<AssessedOpening> assessed)
        {
            if (assessed == null) return 0;

            var count = 0;
            foreach (var opening in assessed)
            {
                if (ResponsibilityScheduleBuilder.Covers(opening.Result.Status)) count++;
            }
            return count;
        }
    }
}
