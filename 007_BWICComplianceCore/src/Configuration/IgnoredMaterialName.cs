using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Configuration {
    /// <summary>
    /// A material name that means nothing to MEP services and is to be removed from any service that
    /// carries it. "Off White" and "Prestarted Red" are appearance colours users put on conduit, and
    /// the service is still PVC.
    /// </summary>
    public sealed class IgnoredMaterialName {
        /// <summary>The name, compared exactly rather than by containment: "Off White" must not also
        /// remove a material called "Off White Render".</summary>
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Built-in category names this applies to, such as "OST_Conduit". Empty means everywhere.
        /// </summary>
        public List<string> Categories { get; set; } = new List<string>();
        /// <summary>Why this is ignored, for whoever reads the project file.</summary>
        public string? Note { get; set; }

        /// <summary>Whether this entry removes <paramref name="materialName"/> from an element in
        /// <paramref name="builtInCategory"/>.</summary>
        public bool Covers(string materialName, string? builtInCategory) {
            // Null is read as empty and both sides are trimmed, so " Off White " and "off white"
            // match "Off White" but "Off White Render" does not.
            if (!string.Equals((materialName ?? string.Empty).Trim(), Name.Trim(), StringComparison.OrdinalIgnoreCase)) {
                return false;
            }
            // A null list is treated like an empty one, so the entry applies in every category
            // rather than none.
            if (Categories == null || Categories.Count == 0) {
                return true;
            }
            foreach (var category in Categories) {
                // A null category matches no listed name, so a restricted entry never removes a
                // material from an element with no category.
                if (string.Equals(category, builtInCategory, StringComparison.OrdinalIgnoreCase)) {
                    return true;
                }
            }
            return false;
        }
    }
}
