using System.Collections.Generic;
using System.Globalization;
using BWICCompliance.Core.Services;

namespace BWICCompliance.Core.Configuration {
    /// <summary>
    /// How services are found and tested against the openings: which models and categories are
    /// searched, and the thresholds the geometry is judged by. Stored as the project's
    /// intersection-settings.json.
    /// </summary>
    public sealed class IntersectionSettings {
        /// <summary>
        /// The standard search: linked models included, every category the clash scan enumerates,
        /// solid geometry on. A property missing from a saved file takes the same value.
        /// </summary>
        public static IntersectionSettings CreateDefault() => new IntersectionSettings();

        /// <summary>Whether linked models are searched at all. Off leaves a federated project's services and walls unread.</summary>
        public bool IncludeLinkedModels { get; set; } = true;

        /// <summary>Links whose name contains any of these are not searched; this wins over the filters.</summary>
        public List<string> ExcludedLinkNames { get; set; } = new List<string>();

        /// <summary>When any are listed, only links whose name contains one of them are searched.</summary>
        public List<string> LinkNameFilters { get; set; } = new List<string>();

        /// <summary>Built-in category names the services are collected from.</summary>
        public List<string> ServiceCategories { get; set; } = new List<string>(CategoryCatalogue.SearchedByDefault);

        /// <summary>Parameters that hold a service's material name, read beside Revit's own material.</summary>
        public List<string> MaterialParameterNames { get; set; } = new List<string> { "Material" };

        /// <summary>How far each opening's box is grown before the services near it are shortlisted.</summary>
        public double BroadPhaseMarginMillimetres { get; set; } = 50;

        /// <summary>Whether a shortlisted pair is tested as solid geometry rather than as overlapping boxes.</summary>
        public bool UseSolidGeometry { get; set; } = true;

        /// <summary>The overlap above which a service and an opening really intersect, rather than touch.</summary>
        public double MinimumIntersectionVolumeCubicMillimetres { get; set; } = 1000;

        /// <summary>How close to the host's full thickness a service must run to count as passing right through.</summary>
        public double ThroughHostToleranceMillimetres { get; set; } = 10;

        /// <summary>The volume of a service outside its opening above which it counts as outside.</summary>
        public double OutsideOpeningVolumeCubicMillimetres { get; set; } = 1000;

        /// <summary>How far past a face the search for an opening's host reaches.</summary>
        public double HostSearchToleranceMillimetres { get; set; } = 25;

        /// <summary>
        /// What makes these settings unusable, in words; empty when they can be used.
        /// </summary>
        public IReadOnlyList<string> Validate() {
            var problems = new List<string>();

            Present(problems, ExcludedLinkNames, "The excluded link names");
            Present(problems, LinkNameFilters, "The link name filters");
            Present(problems, MaterialParameterNames, "The material parameter names");

            // No category gathers no service, and every opening would read as blank.
            if (ServiceCategories == null || !ServiceCategories.Exists(c => !string.IsNullOrWhiteSpace(c))) {
                problems.Add("No service category is listed, so no service could be found in any opening.");
            }

            NotNegative(problems, BroadPhaseMarginMillimetres, "The broad-phase margin", "mm");
            NotNegative(problems, MinimumIntersectionVolumeCubicMillimetres, "The minimum intersection volume", "mm3");
            NotNegative(problems, ThroughHostToleranceMillimetres, "The through-host tolerance", "mm");
            NotNegative(problems, OutsideOpeningVolumeCubicMillimetres, "The outside-opening volume", "mm3");
            NotNegative(problems, HostSearchToleranceMillimetres, "The host search tolerance", "mm");

            return problems;
        }

        private static void Present(List<string> problems, List<string> values, string what) {
            if (values == null) {
                problems.Add(what + " are missing; write an empty list for none.");
            }
        }

        private static void NotNegative(List<string> problems, double value, string what, string unit) {
            if (double.IsNaN(value) || double.IsInfinity(value) || value < 0) {
                problems.Add(what + " must be zero or more; it is "
                    + value.ToString(CultureInfo.InvariantCulture) + " " + unit + ".");
            }
        }
    }
}
