using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Rules;
using BWICCompliance.UI.ViewModels;

namespace BWICCompliance.Revit.Commands
{
    /// <summary>
    /// The rulesets as the short Help diagnostics show them: one line per ruleset id, naming the
    /// version a check uses, and one line per file that was refused. The full diagnostics list every
    /// file.
    /// </summary>
    internal static class RulesetDiagnostics
    {
        /// <summary>The descriptors collapsed to the version of each ruleset that is used, plus every refusal.</summary>
        public static IReadOnlyList<DiagnosticLine> Collapse(IReadOnlyList<RulesetDescriptor> descriptors)
        {
            var lines = new List<DiagnosticLine>();
            if (descriptors == null || descriptors.Count == 0)
            {
                lines.Add(new DiagnosticLine("(none found)", "no compliance check can run", true));
                return lines;
            }

            // The newest valid version of each id, as the provider picks it, and how many others sit beside it.
            var newest = new Dictionary<string, RulesetDescriptor>(StringComparer.OrdinalIgnoreCase);
            var others = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var order = new List<string>();
            foreach (var descriptor in descriptors)
            {
                if (descriptor == null || !descriptor.IsValid) continue;

                if (!newest.TryGetValue(descriptor.RulesetId, out var held))
                {
                    newest[descriptor.RulesetId] = descriptor;
                    others[descriptor.RulesetId] = 0;
                    order.Add(descriptor.RulesetId);
                    continue;
                }

                others[descriptor.RulesetId]++;
                if (Compare(descriptor.Version, held.Version) > 0) newest[descriptor.RulesetId] = descriptor;
            }

            foreach (var id in order)
            {
                var used = newest[id];
                var value = "version " + used.Version + "  " + Short(used.Hash) + "  " + used.Source;
                if (others[id] > 0) value += "  (+" + others[id] + " other version" + (others[id] == 1 ? ")" : "s)");
                lines.Add(new DiagnosticLine(used.RulesetId, value));
            }

            // Refused files are named by their source, since an invalid one may have no trustworthy id.
            foreach (var descriptor in descriptors)
            {
                if (descriptor != null && !descriptor.IsValid)
                    lines.Add(new DiagnosticLine(descriptor.Source, "REFUSED — " + descriptor.Problem, true));
            }

            if (order.Count == 0)
                lines.Insert(0, new DiagnosticLine("(none loaded)", "no compliance check can run", true));

            return lines;
        }

        /// <summary>Dotted versions compared part by part as numbers, a part that is not a number counting as zero.</summary>
        private static int Compare(string left, string right)
        {
            var a = (left ?? string.Empty).Split('.');
            var b = (right ?? string.Empty).Split('.');
            for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                int x = i < a.Length && int.TryParse(a[i], out var p) ? p : 0;
                int y = i < b.Length && int.TryParse(b[i], out var q) ? q : 0;
                if (x != y) return x.CompareTo(y);
            }
            return string.Compare(left, right, StringComparison.Ordinal);
        }

        private static string Short(string hash)
            => string.IsNullOrEmpty(hash) || hash.Length <= 12 ? hash : hash.Substring(0, 12);
    }
}
