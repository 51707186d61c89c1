using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace BWICCompliance.Core.Configuration {
    /// <summary>
    /// How a project recognises its BWIC openings among the model's elements, and how each one's
    /// mark, shape and size are read. Stored as the project's detection-settings.json.
    /// </summary>
    public sealed class BwicDetectionSettings {
        /// <summary>The word "BWIC" standing alone, with spaces, underscores, hyphens and dots as separators.</summary>
        private const string BwicWord = "(?i)(?<![A-Za-z0-9])BWIC(?![A-Za-z0-9])";

        /// <summary>"Builders work" or "builder works", however the two words are run together.</summary>
        private const string BuildersWork = "(?i)(?<![A-Za-z0-9])BUILDERS?[\\s_-]*WORKS?(?![A-Za-z0-9])";

        /// <summary>
        /// The standard detection: an element is an opening when its family or type is named as a
        /// BWIC or builders work opening, or when it carries a ticked "BWIC Opening" parameter.
        /// A property missing from a saved file takes the same value.
        /// </summary>
        public static BwicDetectionSettings CreateDefault() => new BwicDetectionSettings();

        /// <summary>The detection rules, tried in order; the first enabled rule that matches names the opening.</summary>
        public List<DetectionRule> Rules { get; set; } = DefaultRules();

        /// <summary>
        /// Patterns that veto an element whose family or type name matches, whatever rule it meets.
        /// </summary>
        public List<string> ExcludeNamePatterns { get; set; } = new List<string> {
            "(?i)(?<![A-Za-z0-9])SUPERSEDED(?![A-Za-z0-9])",
            "(?i)(?<![A-Za-z0-9])DO[\\s_-]*NOT[\\s_-]*USE(?![A-Za-z0-9])",
            "(?i)(?<![A-Za-z0-9])LEGEND(?![A-Za-z0-9])"
        };

        /// <summary>Element unique ids a user marked as openings, whatever the rules say.</summary>
        public List<string> ManuallyIncluded { get; set; } = new List<string>();

        /// <summary>Element unique ids a user ruled out; this wins over every rule and over an inclusion.</summary>
        public List<string> ManuallyExcluded { get; set; } = new List<string>();

        /// <summary>
        /// Parameters read, in order, for the opening's mark. <see cref="OpeningMarkTokens.ElementId"/>
        /// stands for the element id.
        /// </summary>
        public List<string> OpeningMarkParameters { get; set; } = new List<string> { "BWIC ID", OpeningMarkTokens.ElementId };

        /// <summary>Parameters that state the diameter of a round opening, in order.</summary>
        public List<string> DiameterParameters { get; set; } = new List<string> { "Diameter", "Opening Diameter" };

        /// <summary>Words that mark a parameter as a diameter when no listed diameter parameter is found.</summary>
        public List<string> DiameterNameFragments { get; set; } = new List<string> { "Diameter" };

        /// <summary>Parameters that state the width, in order.</summary>
        public List<string> WidthParameters { get; set; } = new List<string> { "Width", "Opening Width" };

        /// <summary>Parameters that state the height, in order.</summary>
        public List<string> HeightParameters { get; set; } = new List<string> { "Height", "Opening Height" };

        /// <summary>Parameters that state the depth, in order.</summary>
        public List<string> DepthParameters { get; set; } = new List<string> { "Depth", "Opening Depth" };

        /// <summary>Whether an opening with no size parameter is sized from its bounding box.</summary>
        public bool InferDimensionsFromBoundingBox { get; set; } = true;

        /// <summary>The long side over the short side at or above which a rectangular opening is a slot.</summary>
        public double SlotAspectRatio { get; set; } = 3.0;

        /// <summary>Words in a family or type name that state a round opening.</summary>
        public List<string> CircularTypeNameWords { get; set; } = new List<string> { "Round", "Circular", "Circle" };

        /// <summary>Words in a family or type name that state a rectangular opening.</summary>
        public List<string> RectangularTypeNameWords { get; set; } = new List<string> { "Rectangular", "Rectangle", "Square" };

        /// <summary>Words in a family or type name that state a slotted opening.</summary>
        public List<string> SlottedTypeNameWords { get; set; } = new List<string> { "Slot", "Slotted" };

        /// <summary>
        /// What makes these settings unusable, in words; empty when they can be used.
        /// </summary>
        public IReadOnlyList<string> Validate() {
            var problems = new List<string>();

            if (Rules == null) {
                problems.Add("The detection settings have no list of rules.");
            } else {
                // Ids compare without regard to case, as the report's per-rule counts do.
                var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < Rules.Count; i++) {
                    DetectionRule rule = Rules[i];
                    string at = "Detection rule " + (i + 1).ToString(CultureInfo.InvariantCulture);
                    if (rule == null) {
                        problems.Add(at + " is empty.");
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(rule.Id)) {
                        problems.Add(at + " has no id, so the openings it finds could not say where they came from.");
                    } else {
                        at = "Detection rule '" + rule.Id + "'";
                        if (!ids.Add(rule.Id)) {
                            problems.Add("The detection rule id '" + rule.Id + "' is used more than once.");
                        }
                    }
                    CheckList(problems, rule.Categories, at + " categories");
                    CheckPatterns(problems, rule.FamilyNamePatterns, at + " family name patterns");
                    CheckPatterns(problems, rule.TypeNamePatterns, at + " type name patterns");
                    CheckPatterns(problems, rule.WorksetPatterns, at + " workset patterns");
                    if (rule.Parameter != null) {
                        CheckParameter(problems, rule.Parameter, at);
                    }
                }
            }

            CheckPatterns(problems, ExcludeNamePatterns, "The exclusion patterns");
            CheckList(problems, ManuallyIncluded, "The manually included elements");
            CheckList(problems, ManuallyExcluded, "The manually excluded elements");
            CheckList(problems, OpeningMarkParameters, "The opening mark parameters");
            CheckList(problems, DiameterParameters, "The diameter parameters");
            CheckList(problems, DiameterNameFragments, "The diameter name fragments");
            CheckList(problems, WidthParameters, "The width parameters");
            CheckList(problems, HeightParameters, "The height parameters");
            CheckList(problems, DepthParameters, "The depth parameters");
            CheckList(problems, CircularTypeNameWords, "The circular type name words");
            CheckList(problems, RectangularTypeNameWords, "The rectangular type name words");
            CheckList(problems, SlottedTypeNameWords, "The slotted type name words");

            // A ratio of 1 or less would call every rectangle a slot.
            if (double.IsNaN(SlotAspectRatio) || double.IsInfinity(SlotAspectRatio) || SlotAspectRatio <= 1.0) {
                problems.Add("The slot aspect ratio must be a number greater than 1; it is "
                    + SlotAspectRatio.ToString(CultureInfo.InvariantCulture) + ".");
            }

            return problems;
        }

        /// <summary>The standard rules: the family named, the type named, or the parameter ticked.</summary>
        private static List<DetectionRule> DefaultRules() => new List<DetectionRule> {
            new DetectionRule {
                Id = "bwic-family-name",
                Description = "The family is named as a BWIC or builders work opening.",
                Categories = OpeningCategories(),
                FamilyNamePatterns = new List<string> { BwicWord, BuildersWork }
            },
            new DetectionRule {
                Id = "bwic-type-name",
                Description = "The type is named as a BWIC or builders work opening.",
                Categories = OpeningCategories(),
                TypeNamePatterns = new List<string> { BwicWord, BuildersWork }
            },
            new DetectionRule {
                Id = "bwic-parameter",
                Description = "The element's 'BWIC Opening' parameter is ticked.",
                Categories = OpeningCategories(),
                Parameter = new ParameterCondition { Name = "BWIC Opening", Operator = ParameterOperator.IsTruthy }
            }
        };

        /// <summary>The categories the standard rules look in.</summary>
        private static List<string> OpeningCategories() => new List<string> { "OST_GenericModel", "OST_Windows" };

        /// <summary>A list the detector reads must be present.</summary>
        private static bool CheckList(List<string> problems, List<string> values, string what) {
            if (values == null) {
                problems.Add(what + " are missing; write an empty list for none.");
                return false;
            }
            return true;
        }

        /// <summary>Every pattern must compile, since the detector would otherwise throw part-way through a scan.</summary>
        private static void CheckPatterns(List<string> problems, List<string> patterns, string what) {
            if (!CheckList(problems, patterns, what)) {
                return;
            }
            foreach (string pattern in patterns) {
                // An empty pattern is skipped by the detector, so it is harmless here.
                if (string.IsNullOrEmpty(pattern)) {
                    continue;
                }
                try {
                    _ = new Regex(pattern, RegexOptions.CultureInvariant);
                } catch (ArgumentException ex) {
                    problems.Add(what + ": '" + pattern + "' is not a valid regular expression (" + ex.Message + ").");
                }
            }
        }

        private static void CheckParameter(List<string> problems, ParameterCondition condition, string at) {
            if (string.IsNullOrWhiteSpace(condition.Name)) {
                problems.Add(at + " tests a parameter without naming it.");
            }
            if (!Enum.IsDefined(typeof(ParameterOperator), condition.Operator)) {
                problems.Add(at + " uses a parameter test this version does not know.");
                return;
            }
            bool comparesValues = condition.Operator == ParameterOperator.Equals
                || condition.Operator == ParameterOperator.Contains
                || condition.Operator == ParameterOperator.Matches;
            if (!comparesValues) {
                return;
            }
            if (condition.Values == null || !condition.Values.Exists(v => !string.IsNullOrEmpty(v))) {
                problems.Add(at + " compares parameter '" + condition.Name + "' with no value, so it could never match.");
                return;
            }
            if (condition.Operator == ParameterOperator.Matches) {
                CheckPatterns(problems, condition.Values, at + " parameter patterns");
            }
        }
    }
}
