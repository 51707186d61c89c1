using System;
using System.Globalization;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Rules;
using BWICCompliance.Core.Platform;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Ports.Rules;
using BWICCompliance.Core.Services;
using BWICCompliance.Rules.Matching;
using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands;

/// <summary>
/// Runs the compliance CHECK inside the command that asked for it, and returns the outcome ready
/// to cache.
///
/// <para>The compliance check is what gives a BWIC service run its MATCHES / DOES NOT MATCH
/// disposition. Running it here, once for every caller, means no command can go on believing an
/// assessment exists when it was never run.</para>
/// </summary>
internal static class ComplianceCheckRunner
{
    /// <summary>
    /// Asks the ruleset and the library, then checks.
    ///
    /// <para>A ruleset that will not load, a library that will not read and a project whose
    /// settings are unusable are REPORTED, each naming what to correct, because a silent
    /// fall-back to defaults would let the check run against something other than what the
    /// project owner configured.</para>
    /// </summary>
    /// <param name="services">Resolved services. Required.</param>
    /// <param name="scan">The scan whose configurations will be checked. Required.</param>
    /// <param name="logger">Where the outcome is logged; may be null.</param>
    /// <returns>The outcome and a plain-English line for the caller to show.</returns>
    public static ComplianceCheckAttempt Run(
        IServiceProvider services,
        ModelScanResult scan,
        IAppLogger? logger)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(scan);

        // The count is checked before any service is resolved. An empty model never loads the
        // ruleset or the library.
        if (scan.OpeningCount == 0)
        {
            // Not an engine error, and not worth a second pass over nothing — but the caller must
            // NOT then go on presenting a compliance assessment that never happened.
            return ComplianceCheckAttempt.NotRun("No openings were found, so there was nothing to assess.");
        }

        // ---- 1. The ruleset.
        var rulesets = services.GetRequiredService<IRulesetProvider>();
        Ruleset ruleset;
        try
        {
            // The ruleset id is fixed. Only InvalidOperationException is turned into NotRun, so
            // any other failure still escapes.
            ruleset = rulesets.Get("bwic-default");
        }
        catch (InvalidOperationException ex)
        {
            logger?.Error("Compliance check abandoned: no usable ruleset.", ex);
            return ComplianceCheckAttempt.NotRun(
                "The compliance check did not run: the ruleset could not be loaded. " + ex.Message
                + " Help lists every ruleset found and why any of them was refused.");
        }

        // ---- 2. The library the model is checked against.
        var repository = services.GetRequiredService<ITestedSystemRepository>();
        var query = new LibraryQuery();
        IReadOnlyList<BWICCompliance.Core.Model.Library.TestedSystem> verified;
        LibraryVersion version;
        try
        {
            // Both reads use the same query, so the version hash describes the same set of systems
            // that is matched against.
            verified = repository.GetMatchableAsync(query).GetAwaiter().GetResult();
            version = repository.GetVersionAsync(query).GetAwaiter().GetResult();
        }
        catch (InvalidOperationException ex)
        {
            logger?.Error("Compliance check abandoned: the library could not be read.", ex);
            return ComplianceCheckAttempt.NotRun(
                "The compliance check did not run: the Tested Details library could not be read. " + ex.Message);
        }

        // ---- 3. Project settings. A store that cannot be read is corrected, not ignored.
        string project = services.GetRequiredService<IRevitSession>().ActiveDocumentGuid ?? string.Empty;
        BWICCompliance.Core.Configuration.AssessmentSettings assessmentSettings;
        try
        {
            assessmentSettings = services.GetRequiredService<IProjectSettingsStore>().LoadAssessmentSettings(project);
        }
        catch (InvalidOperationException ex)
        {
            logger?.Error("Compliance check abandoned: assessment settings unusable.", ex);
            return ComplianceCheckAttempt.NotRun(
                "The compliance check did not run: this project's assessment settings could not be read. "
                + ex.Message + " Open Project Settings to correct them.");
        }

        // The version stamp names the plugin, ruleset and library that made each disposition.
        var stamp = new VersionStamp(
            Application.BwicApplication.PluginVersion,
            ruleset.RulesetId,
            ruleset.Version,
            rulesets.HashOf(ruleset),
            version.SystemCount.ToString(CultureInfo.InvariantCulture),
            version.Hash);

        ComplianceRunResult run = services.GetRequiredService<ComplianceAssessmentRun>().Run(
            scan.Configurations,
            verified,
            ruleset,
            assessmentSettings.ApplyTo(null),
            stamp,
            new CollectingProgressReporter());

        // Names are read after the check and never fail it. See NamesFor.
        LibraryNames names = NamesFor(repository);
        var dashboard = ComplianceDashboardSource.Project(run);
        var cached = new CachedRun(
            dashboard,
            names,
            ComplianceDashboardSource.ContextOf(run, assessmentSettings),
            services.GetRequiredService<IClock>().UtcNow);

        logger?.Info($"Compliance check assessed {run.Total} opening(s) against {verified.Count} verified system(s); {run.Matched} matched.");

        return ComplianceCheckAttempt.Completed(cached, Describe(run, verified.Count, ruleset, assessmentSettings));
    }

    private static string Describe(
        ComplianceRunResult run,
        int systemCount,
        Ruleset ruleset,
        BWICCompliance.Core.Configuration.AssessmentSettings assessment)
    {
        string openings = run.Total == 1
            ? "The opening was also assessed"
            : run.Total.ToString(CultureInfo.InvariantCulture) + " openings were also assessed";

        // An empty verified library still gives a completed attempt. The wording puts the blame on
        // the library, not on the building.
        if (systemCount == 0)
        {
            return openings + " — but the Tested Details library holds no VERIFIED system, so every one "
                + "of them could only come back as NO TESTED SYSTEM FOUND. That is a statement about the "
                + "library, not about the building. Open the Compliance Dashboard to see them.";
        }

        return openings + " against "
            + systemCount.ToString(CultureInfo.InvariantCulture)
            + (systemCount == 1 ? " verified system" : " verified systems")
            + " using ruleset " + ruleset.RulesetId + "@" + ruleset.Version
            + (assessment.AcceptLowerConfidence
                ? ", with this project's setting accepting values read at "
                    + assessment.AcceptedConfidence.ToString()
                    + " confidence"
                : string.Empty)
            + ". Open the Compliance Dashboard for the results.";
    }

    private static LibraryNames NamesFor(ITestedSystemRepository repository)
    {
        try
        {
            var makers = repository.GetManufacturersAsync().GetAwaiter().GetResult();
            var products = repository.GetProductsAsync().GetAwaiter().GetResult();
            return new LibraryNames(makers, products);
        }
        catch (InvalidOperationException)
        {
            // Names go beside ID columns; their absence must not sink the figures.
            return LibraryNames.Empty;
        }
    }
}
