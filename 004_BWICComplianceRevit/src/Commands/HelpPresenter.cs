using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using BWICCompliance.Core.Model.Licensing;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Ports.Rules;
using BWICCompliance.Revit.Application;
using BWICCompliance.Revit.Licensing;
using BWICCompliance.Revit.Versioning;
using BWICCompliance.UI.ViewModels;
using DalviRo.Licensing;
using Microsoft.Extensions.DependencyInjection;

namespace BWICCompliance.Revit.Commands
{
    /// <summary>
    /// Turns the application's own state into what the Help window shows. Kept out of the window so each rule — which ruleset is active, what the document situation is — is
    /// testable without a window or a Revit session, which a WPF window cannot be in `dotnet test`.
    /// </summary>
    internal static class HelpPresenter
    {
        /// <summary>The Revit release number as text, formatted independently of the user's culture.</summary>
        private static string Version(int release)
            => release.ToString(CultureInfo.InvariantCulture);

        /// <summary>The product card at the head of the window. No licence, and no rule.</summary>
        public static ProductSummary Product(IServiceProvider services)
        {
            var session = services.GetRequiredService<IRevitSession>();
            return new ProductSummary(
                name: "BWIC Compliance",
                positioning: "Detects BWIC openings and the services through them, and compares each one against the documented scope of a tested system.",
                buildVersion: BwicApplication.PluginVersion,
                builtForRevit: Version(RevitVersionAdapterFactory.CompiledForVersion),
                runningRevit: session.RevitVersion);
        }

        /// <summary>
        /// The licence panel's status, plan, message and coverage lines. <paramref name="state"/>, where given, is used instead of <c>licence.State</c>;
        /// <paramref name="trial"/> is the trial's own position, added to the summary as it stands.
        /// </summary>
        public static LicenceSummary Summarise(RaldaLiaLicenseService licence, LicenseState state = null, TrialState trial = null)
        {
            // Development only: the window names the situation rather than reporting a state that does not apply here.
            if (licence == null)
                return new LicenceSummary(
                    isLicensed: true,
                    hasStoredLicence: false,
                    status: "Development build",
                    headline: "Unrestricted — not a licensed copy",
                    message: "This build runs without a licence check. Released builds do not.",
                    deviceId: "(not checked)");

            // A state passed in wins, because after activate or refresh the returned state may be
            // newer than the one the client holds.
            var current = state ?? licence.State;

            var status = current.Status switch
            {
                LicenseStatus.Licensed => current.IsWithinGrace ? "Licensed" : "Confirmation overdue",
                LicenseStatus.Expired => "Expired",
                LicenseStatus.Unconfirmed => "Could not be confirmed",
                _ => "Not activated"
            };

            // The named people come straight off max_users; the activation total is what is actually enforced, so the window derives that ceiling rather than
            // asserting a cap of its own.
            var people = People(current);

            return new LicenceSummary(
                isLicensed: current.IsLicensed,
                hasStoredLicence: current.Stored != null,
                status: status,
                headline: current.PlanText,
                message: current.Message,
                deviceId: licence.DeviceIdForDisplay,
                covers: Covers(people, current.ActivationsUsed, current.ActivationsAllowed),
                expires: current.ExpiresAt?.UtcDateTime.ToString("d MMMM yyyy", CultureInfo.InvariantCulture),
                availability: current.Warning,
                allowanceNote: Ceiling(people))
                .With(TrialSummary.From(trial));
        }

        /// <summary>The seats the licence ceiling is computed from, or none where it states no usable one.</summary>
        private static int? People(LicenseState state)
        {
            var seats = state.Claims?.Number("max_users");
            // The claim is checked for range before the cast, so a zero, negative or oversized
            // max_users means no seats instead of a wrapped value.
            return seats.HasValue && seats.Value > 0 && seats.Value <= int.MaxValue ? (int)seats.Value : (int?)null;
        }

        /// <summary>"2 of 4 activations", with the named people when there are more than one to say it.</summary>
        private static string Covers(int? people, int? used, int? allowed)
        {
            // The activation text appears only with a ceiling, and a missing used count is shown
            // as 0; for example used 2 and allowed 4 gives "2 of 4 activations used".
            var activations = allowed.HasValue ? Count(used ?? 0) + " of " + Count(allowed.Value) + " activations used" : null;
            if (!people.HasValue) return activations;

            var named = people.Value == 1 ? "1 named person" : Count(people.Value) + " named people";
            // With 3 people and that ceiling the line is "3 named people  ·  2 of 4 activations
            // used".
            return activations != null ? named + "  ·  " + activations : named;
        }

        /// <summary>
        /// Where a seat count is two or more, the explanation for a pool of activations that looks more than the named people allowed to use it: the
        /// activations are what is enforced, while the people remain what the licence is granted to.
        /// </summary>
        private static string Ceiling(int? people)
            => people.HasValue && people.Value > 1
                ? "The activation total is what the software enforces, not a further entitlement: it is the number of seats multiplied by the machines each "
                + "person may use. Only the named people above may use the software, whichever machines they use it on."
                : null;

        private static string Count(int value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>The diagnostic section, with each path labelled so the dump reads without context.</summary>
        public static IReadOnlyList<DiagnosticGroup> Diagnostics(IServiceProvider services, RaldaLiaLicenseService licence)
        {
            var session = services.GetRequiredService<IRevitSession>();
            var context = services.GetRequiredService<IUserContext>();
            var groups = new List<DiagnosticGroup>();

            groups.Add(new DiagnosticGroup("BUILD", new[]
            {
                new DiagnosticLine("Plugin version", BwicApplication.PluginVersion),
                new DiagnosticLine("Built for Revit", Version(RevitVersionAdapterFactory.CompiledForVersion)),
                new DiagnosticLine("Running in Revit", session.RevitVersion)
            }));

            groups.Add(new DiagnosticGroup("SESSION", new[]
            {
                new DiagnosticLine("User", context.DisplayName + " (" + context.Identity + ")"),
                new DiagnosticLine("Active document", session.ActiveDocumentTitle ?? "(none open)"),
                new DiagnosticLine("Workshared", session.IsDocumentOpen ? session.IsWorkshared.ToString() : "-")
            }));

            var rulesets = services.GetService<IRulesetProvider>();
            if (rulesets != null)
                groups.Add(new DiagnosticGroup("RULESETS", RulesetDiagnostics.Collapse(rulesets.List())));

            var folders = new List<DiagnosticLine>
            {
                new DiagnosticLine("Log folder", AddinPaths.LogDirectory),
                new DiagnosticLine("Data folder", AddinPaths.UserDataDirectory)
            };
            if (licence != null)
                folders.Add(new DiagnosticLine("Licence file", licence.LicenseFilePath));
            groups.Add(new DiagnosticGroup("FOLDERS", folders));

            return groups;
        }

        /// <summary>The complete technical appendix: build, version adapter, session, every ruleset and the folders.</summary>
        public static IReadOnlyList<DiagnosticGroup> FullDiagnostics(IServiceProvider services, RaldaLiaLicenseService licence)
        {
            var adapter = services.GetRequiredService<IRevitVersionAdapter>();
            var session = services.GetRequiredService<IRevitSession>();
            var context = services.GetRequiredService<IUserContext>();
            var groups = new List<DiagnosticGroup>();

            groups.Add(new DiagnosticGroup("BUILD", new[]
            {
                new DiagnosticLine("Plugin version", BwicApplication.PluginVersion),
                new DiagnosticLine("Built for Revit", Version(RevitVersionAdapterFactory.CompiledForVersion)),
                new DiagnosticLine("Running in Revit", session.RevitVersion),
                new DiagnosticLine("Version adapter", adapter.GetType().Name),
                new DiagnosticLine("Runtime", adapter.RuntimeMoniker)
            }));

            groups.Add(new DiagnosticGroup("SESSION", new[]
            {
                new DiagnosticLine("User", context.DisplayName + " (" + context.Identity + ")"),
                new DiagnosticLine("Active document", session.ActiveDocumentTitle ?? "(none open)"),
                new DiagnosticLine("Workshared", session.IsDocumentOpen ? session.IsWorkshared.ToString() : "-")
            }));

            var rulesets = services.GetService<IRulesetProvider>();
            if (rulesets != null)
            {
                var lines = new List<DiagnosticLine>();
                var descriptors = rulesets.List();
                if (descriptors.Count == 0)
                    lines.Add(new DiagnosticLine("(none found)", "no compliance check can run", true));
                foreach (var descriptor in descriptors)
                {
                    // Refused rulesets are named by their source, since an invalid one may have no
                    // trustworthy id or version.
                    lines.Add(descriptor.IsValid
                        ? new DiagnosticLine(descriptor.RulesetId + "@" + descriptor.Version, Short(descriptor.Hash) + "  " + descriptor.Source)
                        : new DiagnosticLine(descriptor.Source, "REFUSED — " + descriptor.Problem, true));
                }
                groups.Add(new DiagnosticGroup("RULESETS", lines));
            }

            var folders = new List<DiagnosticLine>
            {
                new DiagnosticLine("Log folder", AddinPaths.LogDirectory),
                new DiagnosticLine("Data folder", AddinPaths.UserDataDirectory),
                new DiagnosticLine("Rulesets", AddinPaths.RulesetDirectory)
            };
            if (licence != null)
            {
                folders.Add(new DiagnosticLine("Licence file", licence.LicenseFilePath));
                // Product id is listed only when a licence client exists, next to the licence file
                // it applies to.
                folders.Add(new DiagnosticLine("Product id", "bwic-compliance"));
            }
            groups.Add(new DiagnosticGroup("FOLDERS", folders));

            return groups;
        }

        private static string Short(string hash)
        {
            if (string.IsNullOrEmpty(hash)) return hash;
            // Hashes are cut to 12 characters for display; null or empty is returned as it came.
            return hash.Length > 12 ? hash.Substring(0, 12) : hash;
        }
    }
}
