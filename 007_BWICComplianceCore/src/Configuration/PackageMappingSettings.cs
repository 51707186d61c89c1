using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Configuration {
    /// <summary>
    /// Which package each opening belongs to, and the parameter the package is written into.
    /// Stored as the project's package-mapping.json.
    /// </summary>
    public sealed class PackageMappingSettings {
        /// <summary>
        /// No opening assigned, written into a "BWIC Package" parameter. A property missing from a
        /// saved file takes the same value.
        /// </summary>
        public static PackageMappingSettings CreateDefault() => new PackageMappingSettings();

        /// <summary>The text parameter on the openings the package is written into.</summary>
        public string ParameterName { get; set; } = "BWIC Package";

        /// <summary>One row per assigned opening.</summary>
        public List<PackageAssignment> Assignments { get; set; } = new List<PackageAssignment>();

        /// <summary>
        /// The package an opening is assigned to, or the empty string when it has none.
        /// </summary>
        public string PackageFor(string openingId) {
            PackageAssignment found = Find(openingId);
            return found == null ? string.Empty : found.Package ?? string.Empty;
        }

        /// <summary>
        /// Assigns an opening to a package, replacing any package it had.
        /// </summary>
        public void Assign(string openingId, string package, string familyName, string typeName) {
            if (string.IsNullOrWhiteSpace(openingId)) {
                throw new ArgumentException("An opening id is required.", nameof(openingId));
            }
            if (string.IsNullOrWhiteSpace(package)) {
                throw new ArgumentException("A package name is required.", nameof(package));
            }
            if (Assignments == null) {
                Assignments = new List<PackageAssignment>();
            }

            PackageAssignment existing = Find(openingId);
            if (existing == null) {
                existing = new PackageAssignment { OpeningId = openingId };
                Assignments.Add(existing);
            }
            existing.Package = package.Trim();
            existing.FamilyName = familyName;
            existing.TypeName = typeName;
        }

        /// <summary>Takes an opening's package away. False when it had none.</summary>
        public bool Remove(string openingId) {
            if (Assignments == null || string.IsNullOrEmpty(openingId)) {
                return false;
            }
            int removed = Assignments.RemoveAll(a => a != null && string.Equals(a.OpeningId, openingId, StringComparison.Ordinal));
            return removed > 0;
        }

        /// <summary>
        /// Every package an opening is assigned to, once each in the spelling first used, in
        /// alphabetical order.
        /// </summary>
        public IReadOnlyList<string> KnownPackages() {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var packages = new List<string>();
            if (Assignments == null) {
                return packages;
            }
            foreach (PackageAssignment assignment in Assignments) {
                if (assignment == null || string.IsNullOrWhiteSpace(assignment.Package)) {
                    continue;
                }
                string package = assignment.Package.Trim();
                if (seen.Add(package)) {
                    packages.Add(package);
                }
            }
            packages.Sort(StringComparer.OrdinalIgnoreCase);
            return packages;
        }

        /// <summary>
        /// Drops the rows that name no opening, which nothing could ever be matched to, and
        /// returns how many went.
        /// </summary>
        public int DropUnusableRows() {
            if (Assignments == null) {
                Assignments = new List<PackageAssignment>();
                return 0;
            }
            return Assignments.RemoveAll(a => a == null || string.IsNullOrWhiteSpace(a.OpeningId));
        }

        /// <summary>
        /// What makes these mappings unusable, in words; empty when they can be used.
        /// </summary>
        public IReadOnlyList<string> Validate() {
            var problems = new List<string>();
            if (string.IsNullOrWhiteSpace(ParameterName)) {
                problems.Add("No parameter is named for the package, so it could not be written into the model.");
            }
            if (Assignments == null) {
                problems.Add("The package assignments are missing; write an empty list for none.");
                return problems;
            }

            var openings = new HashSet<string>(StringComparer.Ordinal);
            foreach (PackageAssignment assignment in Assignments) {
                if (assignment == null || string.IsNullOrWhiteSpace(assignment.OpeningId)) {
                    problems.Add("A package assignment names no opening.");
                    continue;
                }
                if (string.IsNullOrWhiteSpace(assignment.Package)) {
                    problems.Add("The opening '" + assignment.OpeningId + "' is assigned to a package with no name.");
                }
                if (!openings.Add(assignment.OpeningId)) {
                    problems.Add("The opening '" + assignment.OpeningId + "' is assigned more than once.");
                }
            }
            return problems;
        }

        private PackageAssignment Find(string openingId) {
            if (Assignments == null || string.IsNullOrEmpty(openingId)) {
                return null;
            }
            // Unique ids are exact, so the match is ordinal.
            foreach (PackageAssignment assignment in Assignments) {
                if (assignment != null && string.Equals(assignment.OpeningId, openingId, StringComparison.Ordinal)) {
                    return assignment;
                }
            }
            return null;
        }
    }
}
