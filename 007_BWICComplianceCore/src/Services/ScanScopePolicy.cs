using System;
using System.Collections.Generic;

using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Ports.Revit;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Judges a proposed scan scope BEFORE the dashboard commits to the read.
    ///
    /// The reviewer can choose any combination of links and model scope in the read. Some choices are
    /// perfectly good; some guarantee a useless report. This class loads nothing and reads nothing, so
    /// it can say which is which before any scanning starts.
    ///
    /// A warning is advice; it never refuses.
    /// </summary>
    public static class ScanScopePolicy
    {
        /// <summary>What the <paramref name="scope"/> would and would not cover, according to <paramref name="offer"/>.</summary>
        public static IReadOnlyList<ScanScopeWarning> Inspect(ScanScopeOffer offer, ScanScopeSettings scope)
        {
            if (offer == null)
            {
                throw new ArgumentNullException(nameof(offer));
            }
            if (scope == null)
            {
                throw new ArgumentNullException(nameof(scope));
            }

            var warnings = new List<ScanScopeWarning>();

            // The check whose absence would look like a clean result.
            if (scope.Coverage == ScanCoverage.ActiveView && !offer.ActiveViewIsScannable)
            {
                warnings.Add(new ScanScopeWarning(
                    ScanScopeConcern.ViewNotScannable,
                    offer.ActiveViewCaveat ?? "The active view cannot be scanned, so the whole model will be read.",
                    "Open a plan, section or 3D view, or choose Scan the whole model."));
            }

            bool anyHostSource = false;
            bool anyServiceSource = false;
            var missingLoad = new List<string>();
            var hiddenInView = new List<string>();

            // Unsearched sources neither count as a host or service source nor raise link
            // warnings.
            foreach (ScanSourceScope source in scope.Sources)
            {
                if (!source.IsSearched)
                {
                    continue;
                }

                // A source counts only when its purpose holds the whole flag, so a combined
                // purpose feeds both checks.
                anyHostSource |= (source.Purpose & ScanPurpose.Hosts) == ScanPurpose.Hosts;
                anyServiceSource |= (source.Purpose & ScanPurpose.Services) == ScanPurpose.Services;

                if (source.IsActiveDocument)
                {
                    // The open document is never looked up among links, so it can never be
                    // reported missing, unloaded or hidden.
                    continue;   // Has no link entry to check against.
                }

                ScanLinkOffer link = Find(offer, source.Key);
                if (link == null)
                {
                    warnings.Add(new ScanScopeWarning(
                        ScanScopeConcern.SourceMissing,
                        "'" + source.DisplayName + "' is no longer placed in this model, so it will not be searched.",
                        "Re-open the scan settings to choose from the links that are there now."));
                    // A missing link skips the load and visibility checks, so each source raises
                    // at most one of these warnings.
                    continue;
                }

                if (!link.IsLoaded)
                {
                    missingLoad.Add(link.DisplayName);
                    continue;
                }

                if (scope.Coverage == ScanCoverage.ActiveView && !link.IsVisibleInActiveView)
                {
                    hiddenInView.Add(link.DisplayName);
                }
            }

            // Without configuration the source checks are skipped, so an unconfigured scope is not
            // warned as lacking hosts or services.
            if (scope.IsConfigured && !anyHostSource)
            {
                warnings.Add(new ScanScopeWarning(
                    ScanScopeConcern.NoHostSource,
                    "No model is being searched for walls and floors. Every opening will report INSUFFICIENT DATA, "
                    + "because a penetration cannot be assessed without the construction it passes through.",
                    "Tick HOSTS against the model that holds the walls and floors — usually the open document or an architectural link."));
            }

            if (scope.IsConfigured && !anyServiceSource)
            {
                warnings.Add(new ScanScopeWarning(
                    ScanScopeConcern.NoServiceSource,
                    "No model is being searched for services. Openings will be found and reported as carrying nothing.",
                    "Tick SERVICES against the model that holds the pipes, ducts and trays."));
            }

            // Raised only when the offer actually has categories; with none offered, an empty
            // selection reads nothing either way.
            if (scope.IsConfigured && scope.OpeningCategories.Count == 0 && offer.Categories.Count > 0)
            {
                // Easy to miss: an empty category selection means EVERY category to the scan, so leaving
                // this box blank reads all of them rather than none.
                warnings.Add(new ScanScopeWarning(
                    ScanScopeConcern.NoOpeningCategory,
                    "No opening category is ticked, and an empty choice means EVERY category to the scan — "
                    + "so this will read all " + offer.Categories.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + " of them rather than none.",
                    "Tick the categories you want, or leave them all ticked."));
            }

            // Unloaded and hidden links are gathered and reported as one warning each, after the
            // per-source warnings, so several links make one message.
            if (missingLoad.Count > 0)
            {
                warnings.Add(new ScanScopeWarning(
                    ScanScopeConcern.LinkNotLoaded,
                    Join(missingLoad) + (missingLoad.Count == 1 ? " is" : " are") + " not loaded, so nothing in "
                    + (missingLoad.Count == 1 ? "it" : "them") + " can be read.",
                    "Load the link in Manage - Manage Links, then scan again."));
            }

            if (hiddenInView.Count > 0)
            {
                warnings.Add(new ScanScopeWarning(
                    ScanScopeConcern.LinkHiddenInView,
                    Join(hiddenInView) + (hiddenInView.Count == 1 ? " is" : " are") + " not shown in the active view and will be skipped.",
                    "Show the link in this view, or choose Scan the whole model."));
            }

            return warnings;
        }

        /// <summary>True when a warning says no model is being searched for hosts.</summary>
        public static bool IsSevere(IReadOnlyList<ScanScopeWarning> warnings)
        {
            if (warnings == null)
            {
                return false;
            }
            foreach (ScanScopeWarning warning in warnings)
            {
                if (warning.Concern == ScanScopeConcern.NoHostSource)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// How many openings the read is going to consider, under the declared scope.
        ///
        /// When openings were chosen by key, counts those that are chosen, reachable under the coverage and
        /// in a ticked category. Otherwise sums the counts of the ticked categories, or of all of them when
        /// none is ticked.
        /// </summary>
        public static int CandidateCount(ScanScopeOffer offer, ScanScopeSettings scope)
        {
            if (offer == null)
            {
                throw new ArgumentNullException(nameof(offer));
            }
            if (scope == null)
            {
                throw new ArgumentNullException(nameof(scope));
            }

            // An explicit opening choice overrides the category counts entirely; keys not present
            // in the offer contribute nothing.
            if (scope.OpeningKeys.Count > 0)
            {
                int keyed = 0;
                foreach (ScanOpeningOffer opening in offer.Openings)
                {
                    if (!scope.OpeningKeys.Contains(opening.Key) || !opening.IsReachableUnder(scope.Coverage))
                    {
                        continue;
                    }
                    // An empty category selection means every category, in line with the warning
                    // above.
                    if (scope.OpeningCategories.Count > 0 && !scope.OpeningCategories.Contains(opening.CategoryName))
                    {
                        continue;
                    }
                    keyed++;
                }
                return keyed;
            }

            int total = 0;
            foreach (ScanCategoryOffer category in offer.Categories)
            {
                if (scope.OpeningCategories.Count > 0 && !scope.OpeningCategories.Contains(category.CategoryName))
                {
                    continue;
                }
                total += category.CountUnder(scope.Coverage);
            }
            return total;
        }

        private static ScanLinkOffer Find(ScanScopeOffer offer, string key)
        {
            if (key == null)
            {
                return null;
            }
            foreach (ScanLinkOffer link in offer.Links)
            {
                // Link keys are compared with case, unlike project keys in the cache.
                if (string.Equals(link.Key, key, StringComparison.Ordinal))
                {
                    return link;
                }
            }
            return null;
        }

        /// <summary>
        /// Beyond two names the message gives only a count, e.g. three links read "3 linked
        /// models".
        /// </summary>
        private static string Join(IReadOnlyList<string> names)
        {
            if (names.Count == 1)
            {
                return "'" + names[0] + "'";
            }
            if (names.Count == 2)
            {
                return "'" + names[0] + "' and '" + names[1] + "'";
            }
            return names.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) + " linked models";
        }
    }

    /// <summary>One thing a scan scope would cause the read to miss or to report incorrectly.</summary>
    public sealed class ScanScopeWarning
    {
        public ScanScopeWarning(ScanScopeConcern concern, string message, string nextStep)
        {
            Concern = concern;
            Message = message ?? string.Empty;
            NextStep = nextStep ?? string.Empty;
        }

        public ScanScopeConcern Concern { get; }

        /// <summary>What the scan will not do, stated plainly.</summary>
        public string Message { get; }

        /// <summary>The next step to take.</summary>
        public string NextStep { get; }

        public override string ToString() => Message + " " + NextStep;
    }
}
