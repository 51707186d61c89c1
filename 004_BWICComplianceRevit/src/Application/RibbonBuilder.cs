/*
 * Builds one ribbon tab with four panels of push buttons, each bound by full type name to a
 * command class in this assembly and given 32- and 16-pixel icons from embedded PNG resources.
 * Build creates or reuses the tab, then adds the Analysis, Review, Configuration and Output panels
 * in that order. Each panel method passes captions, tooltips and an availability class name to
 * AddButton, which builds the button data against the executing assembly's path and then asks
 * SetIcons and LoadIcon for images. A failed icon load is logged as a warning and leaves the
 * button with text only, but failures in tab, panel or button creation outside that reuse case are
 * not caught here.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

using Autodesk.Revit.UI;

using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Revit.Application
{
    /// <summary>
    /// Builds the BWIC Compliance ribbon tab.
    /// </summary>
    /// <remarks>
    /// Every command is reached through a button, and every button names its
    /// <c>BWICCompliance.Revit.Commands.*</c> class in <see cref="PushButtonData.ClassName"/>.
    /// </remarks>
    internal sealed class RibbonBuilder
    {
        /// <summary>
        /// Used both to create the tab and as the parent of every panel, so changing it moves all
        /// four panels together.
        /// </summary>
        private const string TabName = "BWIC Compliance";
        /// <summary>
        /// LoadIcon appends the icon name, a dash, the size and ".png"; "scan" at 32 gives
        /// "BWICCompliance.Revit.Resources.Icons.scan-32.png", which must match the embedded
        /// resource name exactly.
        /// </summary>
        private const string IconResourcePrefix = "BWICCompliance.Revit.Resources.Icons.";

        private readonly IAppLogger _logger;
        /// <summary>
        /// Captured once and given to every button, so Revit looks up each command class by name in
        /// this same assembly.
        /// </summary>
        private readonly string _assemblyPath;

        public RibbonBuilder(IAppLogger logger)
        {
            // A null logger throws; otherwise every message from this class goes through a logger
            // scoped as "RibbonBuilder".
            _logger = logger?.ForScope("RibbonBuilder") ?? throw new ArgumentNullException("logger");
            _assemblyPath = Assembly.GetExecutingAssembly().Location;
        }

        public void Build(UIControlledApplication application)
        {
            if (application == null) throw new ArgumentNullException("application");

            try
            {
                // Revit raises its own ArgumentException when a tab with this name already exists;
                // the catch below treats that as reuse and carries on adding panels to it.
                application.CreateRibbonTab(TabName);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                _logger.Debug("Ribbon tab '" + TabName + "' already exists; reusing it.");
            }

            // Panels appear in call order. Panel creation is not guarded, so an exception here
            // reaches the caller with the earlier panels already on the tab.
            BuildAnalysisPanel(application);
            BuildReviewPanel(application);
            BuildConfigurationPanel(application);
            BuildOutputPanel(application);

            // Reached only if no panel or button creation threw.
            _logger.Info("Ribbon built.");
        }

        // ── Panels ───────────────────────────────────────────────────────

        private void BuildAnalysisPanel(UIControlledApplication application)
        {
            // The second argument is the caption shown under the panel.
            var panel = application.CreateRibbonPanel(TabName, "Analysis");

            // The "\n" in the caption splits the label over two lines. Command and availability
            // classes are passed as typeof(...).FullName so the strings follow any rename of those
            // classes.
            AddButton(
                panel, "BwicScanModel", "Scan\nModel",
                typeof(Commands.ScanModelCommand).FullName, "scan",
                "Find BWIC openings, then assess them against the Tested Details library.",
                "Detects BWIC openings using the rules configured in Project Settings, resolves the " +
                "host wall or floor for each one, and determines which MEP services actually pass " +
                "through. It then assesses every opening it found against verified Tested Systems and " +
                "records the result, the reason and the supporting evidence; open the Compliance " +
                "Dashboard to read them. A result of 'Matches Tested System' means the configuration " +
                "falls within the documented scope of a tested system — it is not a statement of legal " +
                "compliance and does not replace professional review. Nothing is written to the model.",
                typeof(Commands.RequiresOpenDocument).FullName);
        }

        private void BuildReviewPanel(UIControlledApplication application)
        {
            // Buttons on this panel appear in the order they are added below.
            var panel = application.CreateRibbonPanel(TabName, "Review");

            // Available with no document open, so the dashboard can be opened then.
            AddButton(
                panel, "BwicDashboard", "Compliance\nDashboard",
                typeof(Commands.ShowDashboardCommand).FullName, "dashboard",
                "RAG summary of the current model's assessment results.",
                "Shows totals by status, breakdowns by level, service and fire rating, and the most " +
                "common blocking reasons. Selecting a row selects and zooms to that opening in the model.",
                typeof(Commands.AvailableWithoutDocument).FullName);

            // Below the dashboard because that is what it extends: the dashboard reads one
            // assessment and the history keeps the ones it reads from.
            AddButton(
                panel, "BwicAssessmentHistory", "Assessment\nHistory",
                typeof(Commands.ShowAssessmentHistoryCommand).FullName, "history",
                "The assessments recorded for this model, and what changed between two.",
                "Lists the records kept beside this model and compares any two of them: which " +
                "openings changed result, whether their modelled configuration changed, and whether " +
                "the ruleset or the library moved underneath them. That last distinction is the " +
                "point — a result that flipped because a pipe was rerouted is an ordinary day; one " +
                "that flipped because the library was edited is not.",
                typeof(Commands.RequiresOpenDocument).FullName);

            // Saves beside the model and makes no change to it, so availability gates on an
            // open document and nothing else.
            AddButton(
                panel, "BwicRecordAssessment", "Record\nAssessment",
                typeof(Commands.RecordAssessmentCommand).FullName, "record",
                "Record what the current assessment concluded, beside the model.",
                "Writes every opening, every check, the systems matched, the evidence behind them " +
                "and the ruleset and library versions in force to a readable JSON file in a " +
                "'BWIC Compliance' folder next to the model, so the record travels with the " +
                "project. It records what the last run concluded and never assesses anything " +
                "itself. Records are never overwritten.",
                typeof(Commands.RequiresOpenDocument).FullName);

            // Available with no document open, so the library can be opened then.
            AddButton(
                panel, "BwicLibrary", "Tested Details\nLibrary",
                typeof(Commands.ShowLibraryCommand).FullName, "library",
                "Browse, add and review Tested Systems and their evidence.",
                "The evidence-backed library that compliance results are matched against. Only " +
                "systems in the VERIFIED state are used for automatic matching.",
                typeof(Commands.AvailableWithoutDocument).FullName);
        }

        private void BuildConfigurationPanel(UIControlledApplication application)
        {
            // Holds the settings and package-mapping buttons, both tied to an open document
            // through the same availability class.
            var panel = application.CreateRibbonPanel(TabName, "Configuration");

            AddButton(
                panel, "BwicSettings", "Project\nSettings",
                typeof(Commands.ShowProjectSettingsCommand).FullName, "settings",
                "What the ruleset does, and what this project accepts on top of it.",
                "Shows every comparison the engine makes, in the order it makes them, what a model " +
                "must state before an opening can be assessed at all, and what happens when it does " +
                "not. That half is read-only: a ruleset is content-hashed and recorded against every " +
                "assessment, so past results stay reproducible. One decision is yours — whether an " +
                "opening whose checks all pass may be reported as a match where a value was " +
                "interpreted rather than read. It is off until you switch it on, every result it " +
                "changes says so, and it does not reach the checks about where a tested system's " +
                "numbers came from.",
                typeof(Commands.RequiresOpenDocument).FullName);

            // Package assignment is made in the plugin UI, never by writing to the model.
            AddButton(
                panel, "BwicMapPackage", "Map\nPackage",
                typeof(Commands.MapPackageCommand).FullName, "package",
                "Say which package each BWIC family belongs to, so every finding has an owner.",
                "A schedule that says an opening is outside tested scope, and cannot say whose " +
                "package it is, goes to everybody — which means it goes to nobody. This maps " +
                "each BWIC opening family to a subcontractor, so every row of the dashboard and " +
                "the export names the team that has to act on it.\n\n" +
                "The list of families comes from the last scan, so run Scan Model first. " +
                "Assigning a package records a choice and changes nothing in the model; Write to " +
                "File then writes it into an instance parameter on each opening, after showing " +
                "you exactly how many elements it would touch. No family, family type or type " +
                "parameter is ever changed.",
                typeof(Commands.RequiresOpenDocument).FullName);
        }

        private void BuildOutputPanel(UIControlledApplication application)
        {
            var panel = application.CreateRibbonPanel(TabName, "Output");

            // The tooltip is the short hover text and the long description is the extended text;
            // neither affects what the command does.
            AddButton(
                panel, "BwicWriteResults", "Write to\nModel",
                typeof(Commands.WriteResultsCommand).FullName, "write",
                "Write the compliance results onto the BWIC families (§21).",
                "Puts the status, reason, matched system, evidence reference and library version " +
                "onto each opening, so they can be scheduled and tagged in Revit. Off until you " +
                "switch it on, asks before it writes, and is a single undo step. No parameter is " +
                "created: any that are missing are reported.",
                typeof(Commands.RequiresOpenDocument).FullName);

            // Shares the availability class of the write button, so both depend on the same
            // document condition.
            AddButton(
                panel, "BwicExport", "Export\nReport",
                typeof(Commands.ExportReportCommand).FullName, "export",
                "Export the BWIC Compliance Schedule to Excel or CSV.",
                "Produces the compliance schedule with an evidence appendix and a data-quality " +
                "sheet. Every export carries the ruleset and library versions used, so the result " +
                "can be reproduced later.",
                typeof(Commands.RequiresOpenDocument).FullName);

            // The separator splits the two document-bound output buttons from Help.
            panel.AddSeparator();

            // Available with no document open, so help can be read then.
            AddButton(
                panel, "BwicHelp", "Help",
                typeof(Commands.HelpCommand).FullName, "help",
                "Documentation, version information and support.",
                "Shows the plugin, ruleset and library versions, the log file location, and how to " +
                "get support.",
                typeof(Commands.AvailableWithoutDocument).FullName);
        }

        /// <summary>
        /// The name is the button's internal identifier, text is its caption, and commandClass and
        /// availabilityClass are full type names resolved from _assemblyPath. iconName is only the
        /// middle part of a resource name.
        /// </summary>
        private void AddButton(
            RibbonPanel panel,
            string name,
            string text,
            string commandClass,
            string iconName,
            string toolTip,
            string longDescription,
            string availabilityClass = null)
        {
            // The assembly path and class name are all Revit needs to create the command later;
            // nothing here loads the command type.
            var data = new PushButtonData(name, text, _assemblyPath, commandClass)
            {
                ToolTip = toolTip,
                LongDescription = longDescription
            };

            // Without an availability class, Revit greys the button out while no document is open.
            if (availabilityClass != null)
            {
                // Setting this replaces Revit's default availability rule with the named class.
                data.AvailabilityClassName = availabilityClass;
            }

            // AddItem returns a general ribbon item; if the cast to PushButton fails, the button
            // still exists but gets no icons.
            var button = panel.AddItem(data) as PushButton;
            if (button != null)
            {
                // Icons are set on the created button rather than on the data, so this runs only
                // after AddItem succeeded.
                SetIcons(button, iconName);
            }
        }

        // Not inlined: the icon types need WPF, which is resolved only when a button gets its icons.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetIcons(PushButton button, string iconName)
        {
            // Each size is a separate resource and load, so a missing 16-pixel file leaves only
            // the small image null.
            button.LargeImage = LoadIcon(iconName, 32);
            button.Image = LoadIcon(iconName, 16);
        }

        /// <summary>
        /// Loads an embedded ribbon icon, or returns null.
        ///
        /// Icons are supplementary — a missing or unreadable resource must never block
        /// startup or leave the ribbon without a button, so all failure falls back to a
        /// text-only button. <see cref="BitmapCacheOption.OnLoad"/> releases the stream
        /// immediately instead of pinning the manifest resource open for the session.
        /// Freezing lets the same source instance serve the ribbon from any UI thread.
        /// </summary>
        private BitmapImage LoadIcon(string iconName, int size)
        {
            // "history" at 16 gives "BWICCompliance.Revit.Resources.Icons.history-16.png".
            var resourceName = IconResourcePrefix + iconName + "-" + size + ".png";

            try
            {
                // A missing resource yields a null stream, handled below. Exceptions from reading
                // or decoding fall to the catch.
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    // A missing icon is a warning, not an error, because the button still works
                    // without it.
                    if (stream == null)
                    {
                        _logger.Warn("Ribbon icon '" + resourceName + "' was not found.");
                        return null;
                    }

                    var image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad makes EndInit read the whole stream, which is required because the
                    // using block disposes the stream as soon as this method returns.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                    // After Freeze the image can no longer be changed, and changing it would
                    // throw.
                    image.Freeze();

                    return image;
                }
            }
            catch (Exception ex)
            {
                // Catches every exception, logs only its message and returns null, so one bad
                // resource cannot stop the ribbon being built.
                _logger.Warn("Could not load ribbon icon '" + resourceName + "': " + ex.Message);
                return null;
            }
        }
    }
}
